/*
 * Theme definition whose GetLayout returns MainLayout for every layout name, whatever the
 * fallbackToDefault value.
 */
using System;
using Oblalix.AspNetCore.Components.Web.Theming.Theming;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

[ThemeName(Name)]
public class BasicTheme : ITheme, Volo.Abp.DependencyInjection.ITransientDependency
{
    public const string Name = "Basic";

    public virtual Type GetLayout(string name, bool fallbackToDefault = true)
    {
        return typeof(MainLayout);
    }
}
