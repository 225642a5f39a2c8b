using System;
using System.Collections;

/// <summary>
/// Base of SEQUENCE OF / SET OF values. Subclasses create the children in c_ZGA and add them.
/// </summary>
internal abstract class c_PQA : c_WGA, IEnumerable
{
	private readonly c_XGA tag;
	private readonly ArrayList items = new ArrayList();

	protected c_PQA(c_XGA tag)
	{
		this.tag = tag;
	}

	public void c_DE(object item)
	{
		if (item == null)
			throw new ArgumentNullException("item");
		items.Add(item);
	}

	public void c_UE(object item)
	{
		items.Remove(item);
	}

	public void c_RQA()
	{
		items.Clear();
	}

	public object this[int index]
	{
		get { return items[index]; }
		set
		{
			if (value == null)
				throw new ArgumentNullException("value");
			items[index] = value;
		}
	}

	/// <summary>
	/// The items themselves.
	/// </summary>
	public ArrayList c_DJB
	{
		get { return items; }
	}

	public int Count
	{
		get { return items.Count; }
	}

	public void CopyTo(Array array, int index)
	{
		items.CopyTo(array, index);
	}

	public IEnumerator GetEnumerator()
	{
		return items.GetEnumerator();
	}

	/// <summary>
	/// Puts the members of a SET in the order DER writes them (by their encodings), so the
	/// collection reads in its encoded order; a SEQUENCE keeps its order.
	/// </summary>
	public void PreEncode()
	{
		if (tag != c_XGA.c_QQA)
			return;
		byte[][] keys = new byte[items.Count][];
		object[] values = items.ToArray();
		for (int i = 0; i < values.Length; i++)
			keys[i] = c_BHA.c_WQA((c_WGA)values[i]);
		Array.Sort(keys, values, new c_BHA.EncodingComparer());
		items.Clear();
		items.AddRange(values);
	}

	public void c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(this.tag, tag, constructed);
		items.Clear();
	}

	public virtual c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		return null;
	}

	public virtual void c_T0()
	{
	}

	public void c_AHA(byte[] buffer, int offset, int count)
	{
	}

	public void c_FHA(c_BHA writer)
	{
		writer.c_AJB(tag, items);
	}
}
