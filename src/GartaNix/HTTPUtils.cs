/*
 * Sends asynchronous GET and POST requests through UnityWebRequest and hands each result to its
 * callback later, from Update rather than from the send call. Each send method starts the request
 * and appends a RequestItem to a static list. Update must then be called regularly. It polls every
 * operation, copies the outcome into an HTTPResponse, disposes the request, runs the callback and
 * removes the finished items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GartaNix{
	public class HTTPUtils{
		public class HTTPResponse{
			/// <summary>
			/// Set only from isNetworkError, so an HTTP error status such as 404 still counts as
			/// success; the status is in errorCode.
			/// </summary>
			internal bool isSuccess;
			internal long errorCode;

			internal string data;
			internal string error;
			internal DateTime receiveTime;
		}

		class RequestItem{
			internal UnityEngine.Networking.UnityWebRequest www;
			internal AsyncOperation operation;
			internal System.Action<HTTPResponse> callback;

			public RequestItem(UnityWebRequest www, AsyncOperation operation, Action<HTTPResponse> callback){
				this.www = www;
				this.operation = operation;
				this.callback = callback;
			}
		}

		static List<RequestItem> requestItems = new List<RequestItem>();
		static List<RequestItem> willRemoveItems = new List<RequestItem>();

		public static void SendHttpGet(string url, System.Action<HTTPResponse> callback, int timeoutSec = 5){
			UnityWebRequest request = UnityWebRequest.Get(url);
			request.timeout = timeoutSec;
			AsyncOperation operation = request.Send();
			requestItems.Add(new RequestItem(request, operation, callback));
		}

		public static void SendHttpPost(string url, WWWForm data, System.Action<HTTPResponse> callback, int timeoutSec = 5){
			UnityWebRequest request = UnityWebRequest.Post(url, data);
			request.timeout = timeoutSec;
			AsyncOperation operation = request.Send();
			requestItems.Add(new RequestItem(request, operation, callback));
		}

		public static void Update(float dt){
			// The count is read once, so a request sent from inside a callback lies past this
			// bound and is first polled on the next Update.
			int numItems = requestItems.Count;
			if(numItems <= 0){
				return;
			}
			for (int i = 0; i < numItems; i++){
				RequestItem item = requestItems[i];
				if(item.operation.isDone){
					willRemoveItems.Add(item);
					bool isSuccess = !item.www.isNetworkError;
					long errorCode = item.www.responseCode;
					string data = item.www.downloadHandler.text;
					string error = item.www.error;
					string serverTime = item.www.GetResponseHeader("date");
					// Every needed value is copied out above because the request is disposed here,
					// before the callback runs; this happens even when there is no callback.
					item.www.Dispose();
					if(item.callback != null){
						HTTPResponse response = new HTTPResponse();
						response.isSuccess = isSuccess;
						response.errorCode = errorCode;
						if(response.isSuccess){
							response.data = data;
						} else{
							response.error = error;
						}
						// When the date header is missing or unparsable, receiveTime keeps
						// default(DateTime).
						if(!DateTime.TryParse(serverTime, out response.receiveTime)){
							Utility.Log("[HTTPUtils] Cannot parse date time from server. Server Time String: " + serverTime);
						}
						try{
							item.callback(response);
						} catch(System.Exception exce){
							Utility.Log("[HTTPUtils] Error Log " + exce.StackTrace);
						}
					}
				}
			}
			// Removal waits until after the loop so that it cannot shift the indices still being
			// walked.
			if(willRemoveItems.Count > 0){
				foreach (RequestItem item in willRemoveItems){
					requestItems.Remove(item);
				}
				willRemoveItems.Clear();
			}		
		}
	}
}
