/*
 * Sends requests to a remote service, with one public method per server action, all on a lazily
 * created singleton. Each method checks that the caller put its required keys into param, then
 * fills the automatic keys from config, location, device info and the "User" session and sets "do"
 * to the action name. call_api then adds a random value, encodes every key into the query string
 * of the configured service_url and starts the HTTP request. The JSON reply, or an error mapped to
 * a configured message, reaches the handler through EmbedDelegateProxy. Replies are only dumped if
 * the page counter changed while the request was in flight. The caller's param dictionary is
 * modified in place.
 */
using System;
using System.Windows;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using System.Device.Location;
using Microsoft.Phone.Info;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;

using ZALDATIA;

namespace ZALDATIA
{
    public class WebApi
    {
		/// <summary>
		/// Needs name, pwd, nickName, sex and auto from the caller. Location, os, ct, device id and
		/// v are filled automatically. An auth value is added before sending.
		/// </summary>
		public void regSiteUser(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "regSiteUser";
            check_require_field(action, param, new string[]{"name","pwd","nickName","sex","auto",});
            auto_set_field(action, param, new string[]{"lat","lng","os","ct","identify","v",});
            // auth is Utils.md5 of the name value's string form joined with the configured
            // crypto_token. It is set after auto_set_field, so it still goes into the query
            // string.
            param["auth"] = Utils.md5(param["name"] + (string)SystemConfig.getData()["crypto_token"]);
            call_api(param, handler);
		}

		/// <summary>
		/// The login variants differ only in the action name: no location and no auth, just os, ct,
		/// device id and v added.
		/// </summary>
		public void loginSiteUser(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "loginSiteUser";
            check_require_field(action, param, new string[]{"name","pwd","auto",});
            auto_set_field(action, param, new string[]{"os","ct","identify","v",});
            call_api(param, handler);
		}

		public void loginSdoUser(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "loginSdoUser";
            check_require_field(action, param, new string[]{"name","pwd","auto",});
            auto_set_field(action, param, new string[]{"os","ct","identify","v",});
            call_api(param, handler);
		}

		public void loginSinaUser(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "loginSinaUser";
            check_require_field(action, param, new string[]{"name","pwd","auto",});
            auto_set_field(action, param, new string[]{"os","ct","identify","v",});
            call_api(param, handler);
		}

		public void checkVersion(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "checkVersion";
            // Unlike most actions, sessID and autoID are required here from the caller, not filled
            // from the session.
            check_require_field(action, param, new string[]{"sessID","autoID",});
            auto_set_field(action, param, new string[]{"ct","v",});
            call_api(param, handler);
		}

		public void regSdoUser(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "regSdoUser";
            // Same as regSiteUser except that auth is built from ptid instead of name, and
            // sn/snKey/ptid/ptpwd are required.
            check_require_field(action, param, new string[]{"sn","snKey","nickName","sex","auto","ptid","ptpwd",});
            auto_set_field(action, param, new string[]{"os","ct","identify","v","lat","lng",});
            param["auth"] = Utils.md5(param["ptid"] + (string)SystemConfig.getData()["crypto_token"]);
            call_api(param, handler);
		}

		public void regSinaUser(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "regSinaUser";
            check_require_field(action, param, new string[]{"sn","snKey","nickName","sex","auto","ptid","ptpwd",});
            auto_set_field(action, param, new string[]{"os","ct","identify","v","lat","lng",});
            param["auth"] = Utils.md5(param["ptid"] + (string)SystemConfig.getData()["crypto_token"]);
            call_api(param, handler);
		}

		public void getNearPoiList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getNearPoiList";
            check_require_field(action, param, new string[]{"typeID","dist","count",});
            // Besides location and session keys, this adds geo and acc, which auto_set_field fills
            // with fixed constants.
            auto_set_field(action, param, new string[]{"ct","v","lat","lng","geo","sessID","autoID","acc",});
            call_api(param, handler);
		}

		public void checkIn(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "checkIn";
            // Needs poiID, privacy, sync and content from the caller. Location, session ids, ct
            // and v are filled automatically.
            check_require_field(action, param, new string[]{"poiID","privacy","sync","content",});
            auto_set_field(action, param, new string[]{"geo","lat","lng","ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getPoi(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getPoi";
            check_require_field(action, param, new string[]{"poiID",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID","geo",});
            call_api(param, handler);
		}

		public void getPoiFeedList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getPoiFeedList";
            check_require_field(action, param, new string[]{"poiID","start","pageSize","timeStamp",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getAttenFeedList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getAttenFeedList";
            check_require_field(action, param, new string[]{"startID","pageSize","timeStamp","page",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getPoiCheckInUserList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getPoiCheckInUserList";
            check_require_field(action, param, new string[]{"poiID","start","pageSize","timeStamp",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void searchPoi(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "searchPoi";
            check_require_field(action, param, new string[]{"kWord","count",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID","lat","lng","geo",});
            call_api(param, handler);
		}

		public void createRecord(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "createRecord";
            check_require_field(action, param, new string[]{"poiID","content",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void addPoi(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "addPoi";
            check_require_field(action, param, new string[]{"poiName","typeID","subTypeID","phone","address",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID","lat","lng","geo",});
            call_api(param, handler);
		}

		/// <summary>
		/// The query string still carries poiID, content and the automatic keys. The POST body
		/// holds only the file, wrapped as a single multipart part named "image".
		/// </summary>
		public void uploadPhoto(Dictionary<string, object> param, Action<Dictionary<string, object>> handler, byte[] buffer){
            string action = "uploadPhoto";
            check_require_field(action, param, new string[]{"poiID","content",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});

            // In multipart bodies each delimiter line is two dashes followed by the boundary
            // declared in the Content-Type header. That is why these strings start with two more
            // dashes than the boundary value passed to call_api.
            byte[] prefix = Utils.get_bytes("-----------------------------7db1b117506d8\nContent-Disposition: form-data; name=\"image\"; filename=\"照片.jpg\"\nContent-Type: application/octet-stream\n\n");
            byte[] postfix = Utils.get_bytes("\n-----------------------------7db1b117506d8--\n\n");
            // The body is laid out as prefix, image bytes, postfix. For example, with a prefix of
            // P bytes and a 1000-byte image, the image is copied at offset P and the postfix at
            // P+1000. A null buffer throws at buffer.Length.
            byte[] post_buffer = new byte[prefix.Length + buffer.Length + postfix.Length];
            prefix.CopyTo(post_buffer, 0);
            buffer.CopyTo(post_buffer, prefix.Length);
            postfix.CopyTo(post_buffer, prefix.Length + buffer.Length);
            call_api(param, handler, content_type: "multipart/form-data; boundary=---------------------------7db1b117506d8", post_data: post_buffer);
		}

		/// <summary>
		/// Same body layout as uploadPhoto, but the part is named "iconData" and the caller
		/// supplies no required keys.
		/// </summary>
		public void uploadUserIcon(Dictionary<string, object> param, Action<Dictionary<string, object>> handler, byte[] buffer){
            string action = "uploadUserIcon";
            // An empty field list makes the presence check a no-op.
            check_require_field(action, param, new string[]{});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});

            byte[] prefix = Utils.get_bytes("-----------------------------7db1b117506d8\nContent-Disposition: form-data; name=\"iconData\"; filename=\"照片.jpg\"\nContent-Type: application/octet-stream\n\n");
            byte[] postfix = Utils.get_bytes("\n-----------------------------7db1b117506d8--\n\n");
            byte[] post_buffer = new byte[prefix.Length + buffer.Length + postfix.Length];
            prefix.CopyTo(post_buffer, 0);
            buffer.CopyTo(post_buffer, prefix.Length);
            postfix.CopyTo(post_buffer, prefix.Length + buffer.Length);
            call_api(param, handler, content_type: "multipart/form-data; boundary=---------------------------7db1b117506d8", post_data: post_buffer);
		}

		public void getFeedCmtList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getFeedCmtList";
            check_require_field(action, param, new string[]{"feedID","start","pageSize","timeStamp",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void sendCmt(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "sendCmt";
            check_require_field(action, param, new string[]{"feedID","cmtID","content","type",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getUser(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getUser";
            check_require_field(action, param, new string[]{"userID",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void addAtten(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "addAtten";
            check_require_field(action, param, new string[]{"userID",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void rmAtten(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "rmAtten";
            check_require_field(action, param, new string[]{"userID",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		/// <summary>
		/// Paged list actions such as this one leave start and pageSize entirely to the caller;
		/// only session ids, ct and v are added.
		/// </summary>
		public void getAttenList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getAttenList";
            check_require_field(action, param, new string[]{"userID","start","pageSize",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getFansList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getFansList";
            check_require_field(action, param, new string[]{"userID","start","pageSize",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getUserFeedList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getUserFeedList";
            check_require_field(action, param, new string[]{"userID","type","start","pageSize","timeStamp",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getStampList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getStampList";
            check_require_field(action, param, new string[]{"userID",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getMsgGroupList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getMsgGroupList";
            check_require_field(action, param, new string[]{"start","pageSize",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getMsgGroupDetail(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getMsgGroupDetail";
            check_require_field(action, param, new string[]{"msgGroupID","newMsgCount","peerID","start","pageSize",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void sendMsg(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "sendMsg";
            check_require_field(action, param, new string[]{"recvID","content",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getCmtMeList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getCmtMeList";
            check_require_field(action, param, new string[]{"start","pageSize","timeStamp",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getTerritoryList(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getTerritoryList";
            check_require_field(action, param, new string[]{"userID","start","pageSize",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getFeed(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getFeed";
            check_require_field(action, param, new string[]{"feedID",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void bindSyncSite(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "bindSyncSite";
            check_require_field(action, param, new string[]{"site","name","pwd",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void cancelBindSite(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "cancelBindSite";
            check_require_field(action, param, new string[]{"site",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void updateSyncSite(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "updateSyncSite";
            check_require_field(action, param, new string[]{"site","on",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		/// <summary>
		/// Identical in shape to loginSiteUser; only the action name sent in "do" differs.
		/// </summary>
		public void loginSiteUserMagic2(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "loginSiteUserMagic2";
            check_require_field(action, param, new string[]{"name","pwd","auto",});
            auto_set_field(action, param, new string[]{"os","ct","identify","v",});
            call_api(param, handler);
		}

		/// <summary>
		/// Paged by startID and page instead of start, unlike getPoiFeedList.
		/// </summary>
		public void getPoiFeedList2(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getPoiFeedList2";
            check_require_field(action, param, new string[]{"poiID","startID","pageSize","timeStamp","page",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void getUserFeedList2(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "getUserFeedList2";
            check_require_field(action, param, new string[]{"userID","startID","pageSize","timeStamp","page",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		public void feedBack(Dictionary<string, object> param, Action<Dictionary<string, object>> handler){
            string action = "feedBack";
            check_require_field(action, param, new string[]{"content",});
            auto_set_field(action, param, new string[]{"ct","v","sessID","autoID",});
            call_api(param, handler);
		}

		#region 基础设施，一般来说你不用修改

		/// <summary>
		/// Created on first read of Instance. The private constructor forces every caller through
		/// that property.
		/// </summary>
		private static WebApi instance;

		private WebApi() { }

		public static WebApi Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new WebApi();
				}
				return instance;
			}
		}

		/// <summary>
		/// 检查参数是否存在
		/// </summary>
		/// <param name="param"></param>
		/// <param name="fields"></param>
		private void check_require_field(string action, Dictionary<string, object> param, string[] fields)
		{
			// Only key presence is checked, so a key mapped to null passes. The first missing key
			// triggers Utils.app_die with a message naming the action and the key.
			foreach (string key in fields)
			{
				if (!param.ContainsKey(key))
				{
					Utils.app_die("in [" + action + "] param [" + key + "] not found");
				}
			}
		}

		/// <summary>
		/// 自动配置参数 目前支持
		/// </summary>
		/// <param name="param"></param>
		/// <param name="fields"></param>
		private void auto_set_field(string action, Dictionary<string, object> param, string[] fields)
		{
			// Every listed key is overwritten even if the caller already set it. A key that no
			// branch handles calls Utils.app_die() with no message.
			foreach (string key in fields)
			{
				if (key == "os") //操作系统版本
				{
					param[key] = SystemConfig.getData()["os"];
				}
				else if (key == "ct") //客户端标识
				{
					param[key] = SystemConfig.getData()["ct"];
				}
				else if (key == "v") //客户端版本
				{
					param[key] = SystemConfig.getData()["v"];
				}
				else if (key == "lat") //纬度
				{
					param[key] = SystemCore.Instance.position().Latitude;
				}
				else if (key == "lng") //经度
				{
					param[key] = SystemCore.Instance.position().Longitude;
				}
				else if (key == "identify")
				{
					// The device id comes from the DeviceUniqueId entry of SystemCore's device
					// info.
					param[key] = SystemCore.Instance.device_info()["DeviceUniqueId"];
				}
				else if (key == "sessID")
				{
					// sessID and autoID are both read from the dictionary stored in the "User"
					// session entry. That entry must be such a dictionary holding these keys.
					param[key] = ((Dictionary<string, object>)Utils.session("User"))["sessID"];
				}
				else if (key == "autoID")
				{
					param[key] = ((Dictionary<string, object>)Utils.session("User"))["autoID"];
				}
				else if (key == "geo")
				{
					// geo and acc are constants, not read from any device state.
					param[key] = 11;
				}
				else if (key == "acc")
				{
					param[key] = 1000;
				}
				else
				{
					//not found key
					Utils.app_die();
				}
			}
			// Written after the loop, so even an empty field list sends the action name, and any
			// caller-supplied "do" is replaced.
			param["do"] = action;  //api 方法名称
		}


		/// <summary>
		/// timeout, content_type and post_data are passed straight to Utils.do_http_request. Plain
		/// actions leave them at 0 and null, and only the upload methods set a content type and a
		/// body.
		/// </summary>
		private void call_api(Dictionary<string, object> param, Action<Dictionary<string, object>> handler, int timeout = 0, string content_type = null, byte[] post_data = null)
		{
			param["rand"] = new Random().NextDouble().ToString();  //防止被缓存

			// The whole param dictionary, including "rand", "do" and any auth value, becomes the
			// query string. Only the upload bytes travel in the body.
			string url = "http://" + SystemConfig.getData()["service_url"] + "/?" + Utils.build_query_string(param);
			// The proxy records the page counter at send time, which lets the reply be matched
			// against the page that was current when it was sent.
			EmbedDelegateProxy proxy = new EmbedDelegateProxy(handler, Utils.get_page_counter());

			// Utils.do_http_request is given the JSON parser followed by the error callback and
			// then the success callback.
			Utils.do_http_request(url, content_type, post_data, timeout,
				EmbedDelegateProxy.json_decode,
				proxy.error_handler, proxy.succ_handler);
		}

		/// <summary>
		/// Holds the per-request handler and page counter so a late reply can be told apart from a
		/// current one.
		/// </summary>
		private class EmbedDelegateProxy
		{
			private Action<Dictionary<string, object>> handler;
			private int page_counter;

			public EmbedDelegateProxy(Action<Dictionary<string, object>> handler, int page_counter)
			{
				this.handler = handler;
				this.page_counter = page_counter;
			}

			/// <summary>
			/// The parsed JSON is cast to a dictionary, so the reply must be a JSON object.
			/// </summary>
			public static Dictionary<string, object> json_decode(string text)
			{
				return (Dictionary<string, object>)Utils.json_decode(text);
			}

			//错误处理
			public void error_handler(int err_code)
			{
				// Builds a reply shaped like a server response. For example, err_code 404 gives
				// response "404" and message api_err_msg["404"]. A code missing from api_err_msg
				// makes the dictionary indexer throw.
				Dictionary<string, object> return_param = new Dictionary<string, object>();
				return_param["response"] = err_code.ToString();
				Dictionary<string, object> api_err_msg = (Dictionary<string, object>)SystemConfig.getData()["api_err_msg"];
				return_param["message"] = api_err_msg[err_code.ToString()];
				// The reply is delivered only while the page counter still matches the one
				// captured at send time; otherwise it is just dumped.
				if (handler != null && page_counter == Utils.get_page_counter())
				{
					// When the handler's target object is a page, the call is queued on that
					// page's Dispatcher. The counter is checked again inside because navigation
					// may happen before the queued call runs. Other handlers run on whatever
					// thread invoked this callback.
					if (handler.Target is PhoneApplicationPage)
					{
						((PhoneApplicationPage)handler.Target).Dispatcher.BeginInvoke(new Action(() => { if (page_counter == Utils.get_page_counter()) handler(return_param); }));
					}
					else
					{
						handler(return_param);
					}
				}
				else
				{
					Utils.dump(return_param);
				}
			}

			//成功处理
			public void succ_handler(object o)
			{
				// Every successful reply is dumped before delivery, whether or not it is
				// delivered.
				Dictionary<string, object> return_param = (Dictionary<string, object>)o;
				Utils.dump(return_param);
				if (handler != null && page_counter == Utils.get_page_counter())
				{
					if (handler.Target is PhoneApplicationPage)
					{
						((PhoneApplicationPage)handler.Target).Dispatcher.BeginInvoke(new Action(() => { if (page_counter == Utils.get_page_counter()) handler(return_param); }));
					}
					else
					{
						handler(return_param);
					}
				}
				else
				{
					// A stale reply is dumped a second time here and never reaches the handler.
					Utils.dump(return_param);
				}
			}
		}
		#endregion
    }
}
