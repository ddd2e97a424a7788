/*
 * Assembly-level attribute holding one string, set through its constructor and returned unchanged
 * by the RegClientRoot property.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
public class AssemblyRegClientRootAttribute : Attribute
{
    private string _strRegClientRoot;

    public AssemblyRegClientRootAttribute(string RegClientRoot)
    {
        _strRegClientRoot = RegClientRoot;
    }

    public virtual string RegClientRoot
    {
        get { return _strRegClientRoot; }
    }
}
