/*
 * Registers the main database context and the data repositories, picking SQL Server or SQLite from
 * the DatabaseType setting. The setting and connection strings are read once, at registration, so
 * configuration must already be registered before AddCommonServices runs.
 */
using Milavo.Offline.Services.Common.Contexts;
using Milavo.Offline.Services.Common.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Milavo.Offline.Services.Common
{
    public static class Extensions
    {
        public static void AddCommonServices(this IServiceCollection services)
        {
            // A provider is built here only to read IConfiguration; if none is registered,
            // configuration is null and SQLite with an empty connection string is used.
            IConfiguration? configuration = services.BuildServiceProvider().GetService<IConfiguration>();

            string databaseType = configuration?.GetValue<string>("DatabaseType") ?? "SQLITE";
            // The match ignores case, so "SqlServer" selects SQL Server; any other value,
            // including a misspelling, falls through to SQLite.
            if (databaseType.ToUpper() == "SQLSERVER")
            {
                // The context and its options are both scoped, one instance per scope.
                services.AddDbContext<MainDbContext>(
                    options => options.UseSqlServer(configuration?.GetConnectionString("SqlServerConnection") ?? ""),
                    ServiceLifetime.Scoped,
                    ServiceLifetime.Scoped
                );
                Console.WriteLine("Using SQL Server");
            }
            else
            {
                services.AddDbContext<MainDbContext>(
                    options =>
                    {
                        options.UseSqlite(configuration?.GetConnectionString("SQLiteConnection") ?? "");
                    },
                    ServiceLifetime.Scoped,
                    ServiceLifetime.Scoped
                );
                Console.WriteLine("Using SQLite");
            }

            // Register repositories
            services.AddScoped<IAccountRepository, AccountRepository>();
            services.AddScoped<ICourseRepository, CourseRepository>();
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<ITakenExamsRepository, TakenExamsRepository>();
            services.AddScoped<ICompletedUnitsRepository, CompletedUnitsRepository>();

        }
    }
}
