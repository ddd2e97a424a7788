/*
 * Assembly-level attribute holding one string. Diagnostics.Start reads LogComponent as the third
 * folder of the log directory path.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
public class AssemblyLogComponentAttribute : Attribute
{
    private string _strLogComponent;

    public AssemblyLogComponentAttribute(string LogComponent)
    {
        _strLogComponent = LogComponent;
    }

    public virtual string LogComponent
    {
        get { return _strLogComponent; }
    }
}
