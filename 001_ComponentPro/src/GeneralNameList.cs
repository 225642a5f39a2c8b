using System.Collections.Generic;
using System.Text;
using ComponentPro.Security.Certificates;

/// <summary>
/// Keeps names as ContextTaggedValue entries whose tag is the name kind. AddName and parsing
/// through c_ZGA both add entries, and GetNames filters them by kind.
/// </summary>
internal class GeneralNameList : c_PQA, c_WGA
{
  internal GeneralNameList()
    : base(c_XGA.c_ZQA)
  {
  }

  public void AddName(string value, c_OEA kind)
  {
     c_DE(new ContextTaggedValue(new c_SUA(c_XGA.c_KRB, c_A7.c_P7.GetBytes(value)), (int)kind, c_XGA.c_KRB));
  }

  public string[] GetNames(c_OEA kind)
  {
    List<string> names = new List<string>();
    foreach (ContextTaggedValue entry in this)
    {
      if (entry.Tag == (int)kind)
        names.Add(((c_SUA)entry.Inner).c_BVA);
    }
    return names.ToArray();
  }

  c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int id)
  {
     switch (id)
     {
       case 65537:
       case 65538:
         break;
       default:
         // Only ids 65537, 65538 and 65542 are accepted, stored as tags 1, 2 and 6; any other id
         // returns null.
         if (id != 65542)
         return null;
         break;
     }
     c_WGA entry = new ContextTaggedValue(new c_SUA(), id - 65536, c_XGA.c_KRB);
     this.c_DE((ContextTaggedValue)entry);
     return entry;
  }
}
