/*
 * Holds a response body, headers and a status kept as an object, so the status may be a boxed
 * HttpStatusCode or int.
 */
using System.Net;
using System.Net.Http.Headers;

namespace CarePlanApp.web {

	public class ResponseEntity {

		public HttpHeaders? Headers { get; set; }
		public Object? Body { get; set; }
		public Object? Status { get; set; }
		public HttpStatusCode StatusCode {
			get {
				if (Status is HttpStatusCode statusCode) {
					return statusCode;
				} else {
					// Enum.ToObject also accepts undefined numbers, so a status of 299 becomes
					// (HttpStatusCode)299.
					return (HttpStatusCode)Enum.ToObject(typeof(HttpStatusCode), Status!);
				}
			}
		}
		public int StatusCodeValue => (int)Status!;

		public ResponseEntity(Object? body, HttpHeaders? headers, HttpStatusCode status) : this(body, headers, (object)status) { }
		public ResponseEntity(Object? body, HttpHeaders? headers, int rawStatus) : this(body, headers, (object)rawStatus) { }
		public ResponseEntity(Object? body, HttpHeaders? headers, Object? status) {
			this.Body = body;
			this.Headers = headers;
			this.Status = status;
		}
	}
}
