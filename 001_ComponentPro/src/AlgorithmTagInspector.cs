/*
 * Classifies an encoded element by the tags of its direct children. TryIdentify runs c_MEA.c_LEA
 * with a fresh instance as the callback target. c_ZGA records each child's tag and the child
 * count, and that recorded pattern picks the kind and key algorithm. No child is descended into,
 * since c_ZGA returns null.
 */
using System.Security.Cryptography;

internal class AlgorithmTagInspector : c_WGA
{
  private c_XGA[] _tags = new c_XGA[4];
  private int _count = 0;

  public static bool TryIdentify(byte[] data, int length, out c_QDA.c_P3B kind, out ComponentPro.Security.Certificates.KeyAlgorithm keyAlgorithm, out string name)
  {
    AlgorithmTagInspector algorithmIdentifiers = new AlgorithmTagInspector();
    c_MEA.c_LEA(algorithmIdentifiers, data, 0, length);
    name = null;
    keyAlgorithm = ComponentPro.Security.Certificates.KeyAlgorithm.Unsupported;
    kind = c_QDA.c_P3B.c_Q3B;

    // A first child not tagged c_TRB leads to the two-child checks, while a leading c_TRB needs at
    // least three children.
    if (algorithmIdentifiers._tags[0] != c_XGA.c_TRB)
    {
      if (algorithmIdentifiers._count == 2)
      {
        if (algorithmIdentifiers._tags[1] == c_XGA.c_FRB)
        {
          kind = c_QDA.c_P3B.c_T3B;
          keyAlgorithm = ComponentPro.Security.Certificates.KeyAlgorithm.Unsupported;
          return true;
        }
        if (algorithmIdentifiers._tags[1] == c_XGA.c_ERB)
        {
          kind = c_QDA.c_P3B.c_Q3B;
          keyAlgorithm = ComponentPro.Security.Certificates.KeyAlgorithm.Unsupported;
          return true;
        }
      }
    }
    else if (algorithmIdentifiers._count >= 3)
    {
      if (algorithmIdentifiers._tags[1] == c_XGA.c_TRB)
      {
        if (algorithmIdentifiers._tags[2] != c_XGA.c_TRB)
        return false;
        // Reached when the first three children all carry c_TRB. Name and kind are set before the
        // count check, so a count of 7 or 8 returns false with them already changed.
        name = "";
        kind = c_QDA.c_P3B.c_S3B;
        // Six children give DSA and nine or more give RSA, so for example five children fall
        // through to false.
        if (algorithmIdentifiers._count == 6)
        {
          // DSA
          keyAlgorithm = ComponentPro.Security.Certificates.KeyAlgorithm.DSA;
          return true;
        }
        if (algorithmIdentifiers._count >= 9)
        {
          // RSA
          keyAlgorithm = ComponentPro.Security.Certificates.KeyAlgorithm.RSA;
          return true;
        }
      }
      else if (algorithmIdentifiers._tags[2] == c_XGA.c_FRB)
      {
        kind = c_QDA.c_P3B.c_R3B;
        keyAlgorithm = ComponentPro.Security.Certificates.KeyAlgorithm.Unsupported;
        return true;
      }
    }
    return false;
  }

  void c_WGA.c_YGA(c_XGA type, bool constructed, int id)
  {
    c_MEA.c_ARA(c_XGA.c_ZQA, type, constructed);
  }

  c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int id)
  {
    // _count follows the latest id, so it equals the child count when ids arrive as 0, 1, 2 in
    // order. Only the first four tags are kept, which covers every index TryIdentify reads.
    _count = id + 1;
    if (id < 4)
      _tags[id] = type;
    return null;
  }

  void c_WGA.c_T0()
  {
  }

  void c_WGA.c_AHA(byte[] buffer, int offset, int count)
  {
  }

  public void c_FHA(c_BHA writer)
  {
  }
}
