/*
 * Registers both API clients as scoped services under their interfaces, so a scope reuses one
 * instance of each, and header values set on the PMSApiClient instance last for that scope.
 */
using Microsoft.Extensions.DependencyInjection;
using PMS.Blazor.Services.Http.Core.Services;
using PMS.Blazor.Services.Http.Shared.Interfaces;
using PMS.Shared.Core.Shared.Interfaces;

namespace PMS.Blazor.Services.Http.Core.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddPMSApiClient(this IServiceCollection services)
        {
            services.AddScoped<IPMSApiClient, PMSApiClient>();
            services.AddScoped<IAnonymPMSApiClient, AnonymPMSApiClient>();

            return services;
        }
    }
}
