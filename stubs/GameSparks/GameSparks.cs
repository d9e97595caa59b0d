// Stand-in for the GameSparks SDK (GameSparks.Core / Api): data holders over System.Text.Json; every request's Send is answered
// by GSBackend (delivered in the next frame, as the SDK's answers arrive later), the in-process stand-in of the game's server.
using System;
using System.Collections;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Core
{
	public class GSData
	{
		internal readonly JsonObject m_data;

		internal GSData(JsonObject data) { m_data = data ?? new JsonObject(); }

		public string JSON { get { return m_data.ToJsonString(); } }

		public string GetString(string name)
		{
			JsonValue v = m_data[name] as JsonValue;
			return v != null && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;
		}

		public long? GetLong(string name)
		{
			long l; double d;
			JsonValue v = m_data[name] as JsonValue;
			if (v == null || v.GetValueKind() != JsonValueKind.Number) return null;
			string s = v.ToJsonString();
			return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (long)d : (long?)null;
		}

		public int? GetInt(string name) { long? l = GetLong(name); return l == null ? (int?)null : (int)l.Value; }

		public GSData GetGSData(string name) { JsonObject o = m_data[name] as JsonObject; return o == null ? null : new GSData(o); }

		internal bool? GetBoolean(string name)
		{
			JsonValue v = m_data[name] as JsonValue;
			return v == null ? null : v.GetValueKind() == JsonValueKind.True ? true : v.GetValueKind() == JsonValueKind.False ? false : (bool?)null;
		}
	}

	public class GSRequestData : GSData
	{
		public GSRequestData() : base(null) { }
		public GSRequestData(string json) : base(JsonNode.Parse(json) as JsonObject) { }

		internal GSRequestData Set(string key, JsonNode value) { m_data[key] = value; return this; }

		public GSRequestData Add(string key, string value) { return Set(key, JsonValue.Create(value)); }
		public GSRequestData Add(string key, int value) { return Set(key, JsonValue.Create(value)); }
		public GSRequestData Add(string key, float value) { return Set(key, JsonValue.Create(value)); }
		public GSRequestData Add(string key, IList value) { return Set(key, JsonSerializer.SerializeToNode(value)); }
		public GSRequestData Add(string key, IDictionary value) { return Set(key, JsonSerializer.SerializeToNode(value)); }
	}

	public class GSTypedResponse
	{
		internal GSData m_response;

		public GSData Errors { get { return m_response.GetGSData("error"); } }
		public bool HasErrors { get { return Errors != null; } }
		public GSData ScriptData { get { return m_response.GetGSData("scriptData"); } }
	}

	public class GSTypedRequest<T, K> where T : GSTypedRequest<T, K> where K : GSTypedResponse, new()
	{
		internal readonly GSRequestData m_request = new GSRequestData();

		internal GSTypedRequest(string requestType) { m_request.Add("@class", "." + requestType); }

		internal T Set(string key, JsonNode value) { m_request.Set(key, value); return (T)this; }

		/// <summary>
		/// The durable flag is ignored in this stub; in the GameSparks SDK a durable request is
		/// kept and resent until it gets through.
		/// </summary>
		public T SetDurable(bool durable) { return (T)this; }

		public void Send(Action<K> callback)
		{
			K response = new K();
			// The stub's backend answers at once, during Send, on a deep copy of the request, so
			// no request can be lost or time out the way one sent to GameSparks over the network
			// can.
			response.m_response = new GSData(GSBackend.Answer((JsonObject)m_request.m_data.DeepClone()));
			// as the SDK does, the answer arrives later, on the main thread: here in the next frame
			if (callback != null) StandIn.Engine.Later(() => callback(response));
		}
	}
}

namespace GameSparks.Api
{
	internal class ApiNamespace { }
}

namespace GameSparks.Api.Requests
{
	public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
	{
		public AccountDetailsRequest() : base("AccountDetailsRequest") { }
	}

	public class AnalyticsRequest : GSTypedRequest<AnalyticsRequest, AnalyticsResponse>
	{
		public AnalyticsRequest() : base("AnalyticsRequest") { }
		public AnalyticsRequest SetKey(string key) { return Set("key", JsonValue.Create(key)); }
		public AnalyticsRequest SetData(GSRequestData data) { return Set("data", data.m_data.DeepClone()); }
	}

	public class BuyVirtualGoodsRequest : GSTypedRequest<BuyVirtualGoodsRequest, BuyVirtualGoodResponse>
	{
		public BuyVirtualGoodsRequest() : base("BuyVirtualGoodsRequest") { }
		public BuyVirtualGoodsRequest SetCurrencyType(long currencyType) { return Set("currencyType", JsonValue.Create(currencyType)); }
		public BuyVirtualGoodsRequest SetQuantity(long quantity) { return Set("quantity", JsonValue.Create(quantity)); }
		public BuyVirtualGoodsRequest SetShortCode(string shortCode) { return Set("shortCode", JsonValue.Create(shortCode)); }
	}

	public class ConsumeVirtualGoodRequest : GSTypedRequest<ConsumeVirtualGoodRequest, ConsumeVirtualGoodResponse>
	{
		public ConsumeVirtualGoodRequest() : base("ConsumeVirtualGoodRequest") { }
		public ConsumeVirtualGoodRequest SetQuantity(long quantity) { return Set("quantity", JsonValue.Create(quantity)); }
		public ConsumeVirtualGoodRequest SetShortCode(string shortCode) { return Set("shortCode", JsonValue.Create(shortCode)); }
	}

	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest") { }
	}

	public class GooglePlayConnectRequest : GSTypedRequest<GooglePlayConnectRequest, AuthenticationResponse>
	{
		public GooglePlayConnectRequest() : base("GooglePlayConnectRequest") { }
		public GooglePlayConnectRequest SetCode(string code) { return Set("code", JsonValue.Create(code)); }
		public GooglePlayConnectRequest SetDisplayName(string displayName) { return Set("displayName", JsonValue.Create(displayName)); }
		public GooglePlayConnectRequest SetRedirectUri(string redirectUri) { return Set("redirectUri", JsonValue.Create(redirectUri)); }
	}

	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base("LogEventRequest") { }
		public LogEventRequest SetEventKey(string eventKey) { return Set("eventKey", JsonValue.Create(eventKey)); }
		public LogEventRequest SetEventAttribute(string attributeName, string value) { return Set(attributeName, JsonValue.Create(value)); }
		public LogEventRequest SetEventAttribute(string attributeName, long value) { return Set(attributeName, JsonValue.Create(value)); }
		public LogEventRequest SetEventAttribute(string attributeName, GSData value) { return Set(attributeName, value == null ? null : value.m_data.DeepClone()); }
	}
}

namespace GameSparks.Api.Responses
{
	public class AuthenticationResponse : GSTypedResponse
	{
		public string AuthToken { get { return m_response.GetString("authToken"); } }
		public string DisplayName { get { return m_response.GetString("displayName"); } }
		public bool? NewPlayer { get { return m_response.GetBoolean("newPlayer"); } }
		public string UserId { get { return m_response.GetString("userId"); } }
	}

	public class AccountDetailsResponse : GSTypedResponse
	{
		/// <summary>
		/// The stub's backend never puts currency1 to currency6 or location into its answer, so
		/// these read null here, while the account details from GameSparks carry the player's
		/// currency balances.
		/// </summary>
		public long? Currency1 { get { return m_response.GetLong("currency1"); } }
		public long? Currency2 { get { return m_response.GetLong("currency2"); } }
		public long? Currency3 { get { return m_response.GetLong("currency3"); } }
		public long? Currency4 { get { return m_response.GetLong("currency4"); } }
		public long? Currency5 { get { return m_response.GetLong("currency5"); } }
		public long? Currency6 { get { return m_response.GetLong("currency6"); } }
		public GSData Location { get { return m_response.GetGSData("location"); } }
		public GSData VirtualGoods { get { return m_response.GetGSData("virtualGoods"); } }
	}

	public class AnalyticsResponse : GSTypedResponse { }
	public class BuyVirtualGoodResponse : GSTypedResponse { }
	public class ConsumeVirtualGoodResponse : GSTypedResponse { }
	public class LogEventResponse : GSTypedResponse { }
}
