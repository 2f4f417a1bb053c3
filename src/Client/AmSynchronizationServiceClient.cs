/*
 * Sends a batch of updates as JSON in an HTTP POST to the data portal's synchronization endpoint.
 * SendUpdate serializes the list, posts it, and passes the response to VerifyResponse. Transport
 * failures and non-success status codes both become CommunicationException.
 */
using AM.Services.Synchronization.Contracts;
using AM.Services.Synchronization.Models;
using AutomationMachine.Data.Api;
using AutomationMachine.Data.BusinessObjects.Exceptions;
using AutomationMachine.Data.BusinessObjects.Utilities;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using CommunicationException = AutomationMachine.Data.BusinessObjects.Exceptions.CommunicationException;

namespace AM.Services.Synchronization.Client
{
	public class AmSynchronizationServiceClient : IAmSynchronizationServiceClient
	{
		/// <inheritdoc />
		public async Task SendUpdate(List<Update> request)
		{
			using var client = new DataPortalHttpClient();
			var jsonString = JsonConvert.SerializeObject(request, AmJsonSerializerSettings.GetSerializerSettings());

			HttpResponseMessage response;
			try
			{
				response = await client.HttpClient.PostAsync
					(DataPortalWebApiUrl.GetSynchronizationPostRelativeUrl(),
						new StringContent(jsonString, Encoding.Unicode, "application/json"));
			}
			catch (HttpRequestException e)
			{
				// Only HttpRequestException is wrapped. Other exceptions, such as the
				// TaskCanceledException that HttpClient throws on timeout, pass through unchanged.
				throw new CommunicationException("There were communication errors while sending the broadcast.", e);
			}

			await VerifyResponse(response);
		}

		private static async Task VerifyResponse(HttpResponseMessage response, string? responseData = null)
		{
			// The body is read even on success. When a non-empty responseData is passed, it is
			// used instead of reading the body.
			var content = string.IsNullOrEmpty(responseData) ? await response.Content.ReadAsStringAsync() : responseData;
			if (!response.IsSuccessStatusCode)
			{
				throw new CommunicationException($"Synchronization message was not sent successfully. \nAdditional information: {content}");
			}
		}
	}
}
