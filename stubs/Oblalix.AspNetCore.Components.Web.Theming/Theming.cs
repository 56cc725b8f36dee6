// Stand-in for the maker's Oblalix.AspNetCore.Components.Web.Theming library (not served by any
// registry): the theme contract and the options where themes are registered.
using System.Reflection;

namespace Oblalix.AspNetCore.Components.Web.Theming.Theming;

public interface ITheme
{
    Type GetLayout(string name, bool fallbackToDefault = true);
}

[AttributeUsage(AttributeTargets.Class)]
public class ThemeNameAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public class AbpThemingOptions
{
    /// <summary>Theme types keyed by theme name.</summary>
    public ThemeDictionary Themes { get; } = new();

    public string? DefaultThemeName { get; set; }
}

public class ThemeDictionary : Dictionary<string, Type>
{
    /// <summary>Adds the theme under the name of its ThemeNameAttribute, else its type name.</summary>
    public void Add<TTheme>() where TTheme : ITheme
    {
        this[typeof(TTheme).GetCustomAttribute<ThemeNameAttribute>()?.Name ?? typeof(TTheme).Name] = typeof(TTheme);
    }
}
