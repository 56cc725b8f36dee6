// Stand-in for ABP's Volo.Abp.Settings package (not served here): setting values come from the
// configuration section "Settings", so "Settings:App.MenuDisplay.Mode" sets App.MenuDisplay.Mode.
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Settings;

public interface ISettingProvider
{
    Task<string?> GetOrNullAsync(string name);
}

public class ConfigurationSettingProvider(IConfiguration configuration) : ISettingProvider, ITransientDependency
{
    public Task<string?> GetOrNullAsync(string name) => Task.FromResult(configuration[$"Settings:{name}"]);
}
