/*
 * Configures the ASP.NET Core services and request pipeline for the server host. Data protection
 * keys are kept in an XmlElementRepository built from the global settings snapshot and the logger
 * factory. Application Insights sampling settings are bound from the AppInsightsSampling section.
 * Every request first passes through AnswerExceptionsWithStatusAsync, so the mapped exceptions
 * thrown anywhere later become status codes.
 */
using System;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Ui;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server.Shell
{
	public class Startup
	{
		private readonly IConfiguration _configuration;

		public Startup(IConfiguration configuration)
		{
			_configuration = configuration;
		}

		public void ConfigureServices(IServiceCollection services)
		{
			services.AddControllers().AddNewtonsoftJson();
			services.AddAuthentication();
			services.AddAuthorization();
			services.AddDataProtection();
			services.AddOptions<KeyManagementOptions>().Configure<IGlobalAppSettingsSnapshot, ILoggerFactory>(
				(options, snapshot, loggerFactory) => options.XmlRepository = new XmlElementRepository(snapshot, loggerFactory));
			services.AddApplicationInsightsTelemetry();
			services.Configure<AppInsightsSamplingSettings>(_configuration.GetSection("AppInsightsSampling"));
		}

		public void Configure(IApplicationBuilder app)
		{
			// Registered first so it wraps routing, authentication, the user context,
			// authorization and the endpoints.
			app.Use(AnswerExceptionsWithStatusAsync);
			app.UseRouting();
			app.UseAuthentication();
			app.UseMiddleware<UserContextMiddleware>();
			app.UseUiRequestsAuthentication();
			app.UseAuthorization();
			app.UseEndpoints(endpoints =>
			{
				endpoints.MapControllers();
				endpoints.MapUiRequests();
			});
			app.ConfigureAppInsights();
		}

		private static async Task AnswerExceptionsWithStatusAsync(HttpContext context, Func<Task> next)
		{
			// The catch filter runs before unwinding. An exception with no mapped status, or one
			// thrown after the response has started, is not caught and propagates unchanged.
			try
			{
				await next().ConfigureAwait(false);
			}
			catch (Exception ex) when (GetStatusCode(ex) is int statusCode && !context.Response.HasStarted)
			{
				// For example, UserNotFoundException gives 404 with the body "User could not be
				// found.".
				context.Response.StatusCode = statusCode;
				await context.Response.WriteAsync(ex.Message).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Null means no mapping; subclasses match their base type's arm.
		/// </summary>
		private static int? GetStatusCode(Exception ex) => ex switch
		{
			NotFoundException => StatusCodes.Status404NotFound,
			OperationValidationException => StatusCodes.Status400BadRequest,
			UnauthorizedAccessException => StatusCodes.Status403Forbidden,
			_ => null
		};
	}
}
