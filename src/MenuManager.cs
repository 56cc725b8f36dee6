/*
 * Builds the main menu by having each injected contributor append to one shared list in turn. Only
 * the top level of the result is then sorted by SortOrder.
 */
using Microsoft.Extensions.DependencyInjection;
using Oblalix.Web.UI;
using Volo.Abp.DependencyInjection;

namespace Oblalix.AspNetCore.Components.Web.BasicTheme;

public class MenuManager(IEnumerable<IAppMenuContributor> contributors) : IMenuManager, ISingletonDependency
{
    public async Task<MenuInfoModel> GetAsync(string name)
    {
        // The name is ignored, and a new empty model is returned for any input.
        return await Task.FromResult(new MenuInfoModel());
    }

    public async Task<List<MenuInfoModel>> GetMainMenuAsync()
    {
        var menus = new List<MenuInfoModel>();

        foreach (var contributor in contributors)
        {
            await contributor.ContributeAsync(menus);
        }

        return menus.SortTopLevel();
    }
}
