/*
 * Keeps a list of object identifiers, storing each one as a c_UQA item in the c_PQA base and
 * converting to and from ObjectIdentifier whenever items go in or come out; null identifiers are
 * rejected.
 */
using System;
using ComponentPro.Security.Cryptography;

internal class c_DFA : c_PQA, c_WGA
{
	// Constructors

	internal c_DFA() : base(c_XGA.c_ZQA) { }

	// Public instance methods

	public void c_DE(ObjectIdentifier oid)
	{
		if (oid == null)
			throw new ArgumentNullException("oid");

		base.c_DE(new c_UQA(oid));
	}

	// Explicit interface implementations

	c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int tag)
	{
		// A new empty c_UQA is appended first and then returned so that it can be filled
		// afterwards.
		c_WGA identifier = new c_UQA();

		base.c_DE(identifier);
		return identifier;
	}

	// Public instance properties

	public ObjectIdentifier this[int index] {
		get { return ((c_UQA) base[index]).c_RRA; }
		set {
			if (value == null)
				throw new ArgumentNullException("value");

			base[index] = new c_UQA(value);
		}
	}
}
