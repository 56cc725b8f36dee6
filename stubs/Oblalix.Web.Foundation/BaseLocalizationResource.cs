// Stand-in for the maker's Oblalix.Web.Foundation library (not served by any registry): the
// localization resource type. It ships no texts, so IStringLocalizer falls back to each key.
namespace Oblalix.Web.Foundation;

public class BaseLocalizationResource
{
}
