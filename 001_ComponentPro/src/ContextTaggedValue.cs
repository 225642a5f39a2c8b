using System;

/// <summary>
/// Wraps another element under a context tag number. Parse callbacks go straight to the inner
/// element, and writing hands the tag and the inner element to the writer's c_FVA.
/// </summary>
internal class ContextTaggedValue : c_WGA
{
  private c_WGA _inner;
  private readonly int _tag;
  private readonly c_XGA _innerType;

  public ContextTaggedValue(c_WGA inner, int tag, c_XGA type)
  {
    if (inner == null)
      throw new ArgumentNullException("inner");
    _inner = inner;
    _tag = tag;
    _innerType = type;
  }

  public void c_YGA(c_XGA type, bool constructed, int id)
  {
    // The inner element is told its type is _innerType rather than the type read here.
    c_MEA.c_ARA(c_XGA.c_EVA, type, constructed);
    _inner.c_YGA(_innerType, constructed, id);
  }

  public c_WGA c_ZGA(c_XGA type, bool constructed, int id)
  {
    return _inner.c_ZGA(type, constructed, id);
  }

  public void c_T0()
  {
    _inner.c_T0();
  }

  public void c_AHA(byte[] buffer, int offset, int count)
  {
    _inner.c_AHA(buffer, offset, count);
  }

  void c_WGA.c_FHA(c_BHA writer)
  {
    writer.c_FVA(_tag, _inner);
  }

  internal c_WGA Inner
  {
    get { return _inner; }
  }

  public int Tag
  {
    get { return _tag; }
  }
}
