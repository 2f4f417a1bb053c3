// Stand-in for the data portal server: takes the synchronization posts at the client's base address
// and hands each body to the host's handler; a handler that throws gets an error reply with its message.
using System.Net;
using System.Text;
using AutomationMachine.Data.Api;

namespace Stubs
{
	public class DataPortalServer : IDisposable
	{
		private readonly HttpListener listener = new();

		public DataPortalServer(Action<string> handler)
		{
			listener.Prefixes.Add(DataPortalHttpClient.BaseAddress + DataPortalWebApiUrl.GetSynchronizationPostRelativeUrl());
			listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					Serve(await listener.GetContextAsync(), handler);
				}
			});
		}

		private static void Serve(HttpListenerContext context, Action<string> handler)
		{
			var reply = "";
			try
			{
				handler(new StreamReader(context.Request.InputStream, context.Request.ContentEncoding).ReadToEnd());
			}
			catch (Exception e)
			{
				context.Response.StatusCode = 500;
				reply = e.Message;
			}
			context.Response.Close(Encoding.UTF8.GetBytes(reply), false);
		}

		public void Dispose() => listener.Close();
	}
}
