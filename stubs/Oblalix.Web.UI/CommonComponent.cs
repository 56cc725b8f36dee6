// Stand-in for the maker's Oblalix.Web.UI library (not served by any registry): the base class of
// the theme's menu components.
using Microsoft.AspNetCore.Components;

namespace Oblalix.Web.UI;

public abstract class CommonComponent : ComponentBase
{
    /// <summary>Lowercases a URL; null gives an empty string.</summary>
    protected string ToLower(string? value) => value?.ToLowerInvariant() ?? string.Empty;
}
