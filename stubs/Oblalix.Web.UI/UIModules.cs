// Stand-in for the maker's Oblalix.Web.UI library (not served by any registry): the ABP modules
// that the theme module depends on. The theme registers what it uses itself.
using Volo.Abp.Modularity;

namespace Oblalix.Web.UI;

public class UIModule : AbpModule
{
}

public class AntUIModule : AbpModule
{
}
