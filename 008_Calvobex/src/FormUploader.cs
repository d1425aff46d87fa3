/*
 * Queues two kinds of four-string reports and uploads each one as an HTTP form POST. The Submit
 * methods wrap their strings in a RequestMessage or ResponseMessage and enqueue it. The
 * HandleMessage override picks the upload routine by message type. Each routine posts to its own
 * endpoint under Defaults.SecondaryLabel, turns the reply into a LabelKind and passes it to its
 * callback.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Net;
using Calvobex.GoogleMap.DataLayers;

internal class FormUploader : MessageQueueBase {
	#region [Delegates/Events/Fields/Properties]
	private ResultCallback primaryCallback;
	private ResultCallback secondaryCallback;

	internal ResultCallback PrimaryCallback {
		get { return primaryCallback; }
		set { primaryCallback = value; }
	}

	internal ResultCallback SecondaryCallback {
		get { return secondaryCallback; }
		set { secondaryCallback = value; }
	}
	#endregion

	#region [Methods]
	/// <summary>
	/// RequestMessage is tested first, and a message of any other type is dropped without a
	/// callback.
	/// </summary>
	protected internal override void HandleMessage(MessageBase message) {
		var r1 = (message as RequestMessage);
		if(r1 != null) {
			UploadFirstReport(r1);
			return;
		}
		var r2 = (message as ResponseMessage);
		if(r2 != null) {
			UploadSecondReport(r2);
		}
	}

	internal void SubmitFirstReport(string messageId, string source, string target, string body) {
		var r = new RequestMessage() {
			MessageId = messageId,
			MessageSource = source,
			MessageTarget = target,
			RequestBody = body,
		};
		Enqueue(r);
	}

	internal void SubmitSecondReport(string messageId, string source, string target, string body) {
		var r = new ResponseMessage() {
			MessageId = messageId,
			MessageSource = source,
			MessageTarget = target,
			ResponseBody = body,
		};
		Enqueue(r);
	}

	/// <summary>
	/// The body goes out under the PARAM_FROM_DATE field. Any exception, whether from the network
	/// or from parsing, gives ConnectionFailed. The callback runs on both success and failure, and
	/// is skipped only when it is null.
	/// </summary>
	private void UploadFirstReport(RequestMessage request) {
		LabelKind response = LabelKind.ConnectionFailed;
		try {
			using (var client = new WebClient()) {
				var values = new NameValueCollection() { { WS.PARAM_SECURE_ID, request.MessageId }, { WS.PARAM_FROM_GEO, request.MessageSource }, { WS.PARAM_TO_GEO, request.MessageTarget }, { WS.PARAM_FROM_DATE, request.RequestBody } };

				var raw = client.UploadValues(Defaults.SecondaryLabel + POINTPERSON_WS, WS.POST, values);
				var s = Encoding.UTF8.GetString(raw);

				response = ParseStatusCode(s);
			}
		} catch(Exception) {
			response = LabelKind.ConnectionFailed;
		}
		if(PrimaryCallback != null) {
			PrimaryCallback(response);
		}
	}

	/// <summary>
	/// Works like UploadFirstReport, but posts to the POINTINFO_WS endpoint and reports to
	/// SecondaryCallback.
	/// </summary>
	private void UploadSecondReport(ResponseMessage request) {
		LabelKind response = LabelKind.ConnectionFailed;
		try {
			using (var client = new WebClient()) {
				var values = new NameValueCollection() { { WS.PARAM_SECURE_ID, request.MessageId }, { WS.PARAM_FROM_GEO, request.MessageSource }, { WS.PARAM_TO_GEO, request.MessageTarget }, { WS.PARAM_FROM_DATE, request.ResponseBody } };

				var raw = client.UploadValues(Defaults.SecondaryLabel + POINTINFO_WS, WS.POST, values);
				var s = Encoding.UTF8.GetString(raw);

				response = ParseStatusCode(s);
			}
		} catch(Exception) {
			response = LabelKind.ConnectionFailed;
		}
		if(SecondaryCallback != null) {
			SecondaryCallback(response);
		}
	}
	#endregion
}
