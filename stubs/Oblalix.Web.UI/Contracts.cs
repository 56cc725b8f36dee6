// Stand-in for the maker's Oblalix.Web.UI library (not served by any registry): the menu
// contracts that the theme implements and calls.
namespace Oblalix.Web.UI;

public interface IMenuManager
{
    Task<MenuInfoModel> GetAsync(string name);

    Task<List<MenuInfoModel>> GetMainMenuAsync();
}

public interface IAppMenuContributor
{
    Task ContributeAsync(ICollection<MenuInfoModel> menus);
}
