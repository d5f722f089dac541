/*
 * Declares two attribute classes that only store values behind get and set methods.
 * SettingAttribute holds enabled, visible and editable flags plus a label, all with defaults from
 * its constructor. ToggleAttribute applies only to assemblies and keeps a fixed value set at
 * construction plus a separate, changeable default flag.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Allowed on nearly any target and more than once on the same one, but not inherited by derived
/// classes.
/// </summary>
[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
    AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
    AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate,
    Inherited = false, AllowMultiple = true)]
sealed class SettingAttribute : Attribute
{
    bool enabled;
    bool visible;
    string label;
    bool editable;

    public SettingAttribute()
    {
        this.enabled = true;
        this.visible = true;
        // The label defaults to this string until SetLabel replaces it; the three flags all start
        // true.
        this.label = "Sprites/progress";
        this.editable = true;
    }

    public bool GetEnabled()
    {
        return this.enabled;
    }

    public void SetEnabled(bool value)
    {
        this.enabled = value;
    }

    public bool GetVisible()
    {
        return this.visible;
    }

    public void SetVisible(bool value)
    {
        this.visible = value;
    }

    public string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }

    public bool GetEditable()
    {
        return this.editable;
    }

    public void SetEditable(bool value)
    {
        this.editable = value;
    }
}

/// <summary>
/// At most one per assembly, unlike SettingAttribute.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
[ComVisible(true)]
sealed class ToggleAttribute : Attribute
{
    bool value;
    bool enabledByDefault;

    /// <summary>
    /// The given value is returned by GetValue; enabledByDefault starts true whatever the argument.
    /// </summary>
    public ToggleAttribute(bool value)
    {
        this.value = value;
        // Independent of value; only SetEnabledByDefault can change it.
        this.enabledByDefault = true;
    }

    public bool GetValue()
    {
        return this.value;
    }

    public bool GetEnabledByDefault()
    {
        return this.enabledByDefault;
    }

    public void SetEnabledByDefault(bool val)
    {
        this.enabledByDefault = val;
    }
}
