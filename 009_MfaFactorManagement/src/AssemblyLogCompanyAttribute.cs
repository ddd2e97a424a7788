/*
 * Assembly-level attribute holding one string. Diagnostics.Start reads LogCompany as the first log
 * folder under common application data.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
public class AssemblyLogCompanyAttribute : Attribute
{
    private string _strLogCompany;

    public AssemblyLogCompanyAttribute(string LogCompany)
    {
        _strLogCompany = LogCompany;
    }
    
    public virtual string LogCompany
    {
        get { return _strLogCompany; }
    }
}
