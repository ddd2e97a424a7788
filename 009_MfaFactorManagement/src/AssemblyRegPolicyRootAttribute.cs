/*
 * Assembly-level attribute holding one string, set through its constructor and returned unchanged
 * by the RegPolicyRoot property.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
public class AssemblyRegPolicyRootAttribute : Attribute
{
    private string _strRegPolicyRoot;

    public AssemblyRegPolicyRootAttribute(string RegPolicyRoot)
    {
        _strRegPolicyRoot = RegPolicyRoot;
    }

    public virtual string RegPolicyRoot
    {
        get { return _strRegPolicyRoot; }
    }
}
