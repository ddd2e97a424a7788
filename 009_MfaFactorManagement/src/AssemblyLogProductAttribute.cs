/*
 * Assembly-level attribute holding one string. Diagnostics.Start reads LogProduct as the second
 * folder of the log directory path.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
public class AssemblyLogProductAttribute : Attribute
{
    private string _strLogProduct;

    public AssemblyLogProductAttribute(string LogProduct)
    {
        _strLogProduct = LogProduct;
    }

    public virtual string LogProduct
    {
        get { return _strLogProduct; }
    }
}
