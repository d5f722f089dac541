using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
    AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
    AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate,
    Inherited = false, AllowMultiple = true)]
sealed class SettingAttribute : Attribute
{
    bool msg;
    bool msHud;
    string asset;
    bool logText;

    /// <summary>
    /// Defaults: every flag true, with the label set to the asset path.
    /// </summary>
    public SettingAttribute()
    {
        this.msg = true;
        this.msHud = true;
        // This asset path is a default that SetLabel can replace.
        this.asset = "Sprites/progress";
        this.logText = true;
    }

    public bool GetEnabled()
    {
        return this.msg;
    }

    public void SetEnabled(bool value)
    {
        this.msg = value;
    }

    public bool GetVisible()
    {
        return this.msHud;
    }

    public void SetVisible(bool value)
    {
        this.msHud = value;
    }

    public string GetLabel()
    {
        return this.asset;
    }

    public void SetLabel(string value)
    {
        this.asset = value;
    }

    public bool GetEditable()
    {
        return this.logText;
    }

    public void SetEditable(bool value)
    {
        this.logText = value;
    }
}

/// <summary>
/// Applies only to assemblies and may appear once.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
[ComVisible(true)]
sealed class ToggleAttribute : Attribute
{
    bool isUsed;
    bool isAti;

    /// <summary>
    /// The given value is returned by GetValue; isAti starts true whatever the argument.
    /// </summary>
    public ToggleAttribute(bool setIsUsed)
    {
        this.isUsed = setIsUsed;
        // Independent of setIsUsed; only SetEnabledByDefault can change it.
        this.isAti = true;
    }

    public bool GetValue()
    {
        return this.isUsed;
    }

    public bool GetEnabledByDefault()
    {
        return this.isAti;
    }

    public void SetEnabledByDefault(bool val)
    {
        this.isAti = val;
    }
}
