/*
 * Wraps an incoming request in one of two ways. It copies the URI, method, body and headers from a
 * WebView2 resource-request event. Otherwise, for requests built in code, it starts from a
 * parameter string with an empty URI and method, an empty body stream and no headers. Parameters
 * are parsed once in the constructor.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Net.Http;

namespace CarePlanApp.web {
	public class WebRequest {

		private CoreWebView2WebResourceRequestedEventArgs? _rawRequestEvent;
		private WebRequestParameters _parameters;
		public string Uri { get; set; }
		public string Method { get; set; }
		public Stream Content { get; set; }
		public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> Headers { get; set; }
		public WebRequestParameters Parameters {
			get {
				return _parameters;
			}
		}

		public WebRequest(string parameters = "") {
			_parameters = new WebRequestParameters(parameters);
			Uri = string.Empty;
			Method = string.Empty;
			Content = new MemoryStream();
			Headers = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
		}
		public WebRequest(CoreWebView2WebResourceRequestedEventArgs rawRequestEvent) {
			_rawRequestEvent = rawRequestEvent;
			_parameters = new WebRequestParameters(rawRequestEvent.Request);
			Uri = rawRequestEvent.Request.Uri;
			Method = rawRequestEvent.Request.Method;
			Content = rawRequestEvent.Request.Content;
			Headers = rawRequestEvent.Request.Headers;
		}
	}
}
