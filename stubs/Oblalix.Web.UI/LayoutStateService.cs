// Stand-in for the maker's Oblalix.Web.UI library (not served by any registry): the layout state
// that the theme's components share within one scope.
namespace Oblalix.Web.UI;

/// <summary>
/// Shared layout state. Every setter raises <see cref="OnChange"/>, through which the components
/// re-render.
/// </summary>
public class LayoutStateService
{
    private List<MenuInfoModel> _menuInfos = [];
    private string? _activeMenuGroupKey;
    private string? _activeModuleName;
    private string _appTitle = string.Empty;
    private string? _currentTenantName;
    private MenuDisplayMode _menuDisplayMode;
    private bool _isZenMode;
    private WebsiteProfile? _websiteProfile;

    public event Action? OnChange;

    public List<MenuInfoModel> MenuInfos { get => _menuInfos; set => Set(ref _menuInfos, value); }

    public string? ActiveMenuGroupKey { get => _activeMenuGroupKey; set => Set(ref _activeMenuGroupKey, value); }

    public string? ActiveModuleName { get => _activeModuleName; set => Set(ref _activeModuleName, value); }

    public string AppTitle { get => _appTitle; set => Set(ref _appTitle, value); }

    public string? CurrentTenantName { get => _currentTenantName; set => Set(ref _currentTenantName, value); }

    public MenuDisplayMode MenuDisplayMode { get => _menuDisplayMode; set => Set(ref _menuDisplayMode, value); }

    public bool IsZenMode { get => _isZenMode; set => Set(ref _isZenMode, value); }

    public WebsiteProfile? WebsiteProfile { get => _websiteProfile; set => Set(ref _websiteProfile, value); }

    private void Set<T>(ref T field, T value)
    {
        field = value;
        OnChange?.Invoke();
    }
}
