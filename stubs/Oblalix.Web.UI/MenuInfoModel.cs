// Stand-in for the maker's Oblalix.Web.UI library (not served by any registry): the menu model and
// the enums and profile that the theme reads. Only the members the theme uses.
namespace Oblalix.Web.UI;

/// <summary>
/// One node of the menu tree: a group with children, a leaf with a Url, or a divider.
/// </summary>
public class MenuInfoModel
{
    public string? DisplayName { get; set; }

    public string? Url { get; set; }

    /// <summary>The name of a <see cref="Oblalix.Web.UI.MenuType"/> value.</summary>
    public string? MenuType { get; set; }

    public List<MenuInfoModel>? ChildMenus { get; set; }

    public int? SortOrder { get; set; }

    public string? RequiredPermissionName { get; set; }

    public string? HomeUrl { get; set; }

    public string? SystemName { get; set; }

    public string? ParentId { get; set; }

    /// <summary>The item's menu key, unique per item.</summary>
    public string UniqueId { get; set; } = Guid.NewGuid().ToString("N");
}

public enum MenuType
{
    Group,
    Leaf,
    Divider
}

public enum MenuDisplayMode
{
    LeftSide,
    Top,
    RightSide
}

public class WebsiteProfile
{
    public string? WebsiteHost { get; set; }

    public string? WebsiteDomain { get; set; }

    public string? WebsiteFortherecord { get; set; }
}
