	/*
	 * Wraps a status string and a response object into the envelope that WebSocketSender
	 * serializes; the sender always uses status "0".
	 */
	namespace Talretor.Tablets.WebServices {
		class WebServiceResponseDTO {
			public string Status { get; private set; }
			public object Response { get; private set; }
			public WebServiceResponseDTO( string status, object response) {
				this.Status = status;
				this.Response = response;
			}
		}
	}
