// Stand-in for the game's GameSparks backend (a game's server, not rebuilt): answers each request from what it was sent;
// keeps players, virtual goods and saved player/party/item data in memory; records analytics and other events.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameSparks.Core
{
	internal static class GSBackend
	{
		class Player
		{
			public string userId, displayName;
			public JsonObject goods = new JsonObject(), items = new JsonObject();
			public JsonObject playerData, heroParty;
		}

		static readonly Dictionary<string, Player> s_players = new Dictionary<string, Player>();
		static Player s_current;
		internal static readonly List<GSData> Recorded = new List<GSData>();

		internal static void Reset() { s_players.Clear(); s_current = null; Recorded.Clear(); }

		internal static JsonObject Answer(JsonObject rq)
		{
			JsonObject rs = new JsonObject();
			string type = Str(rq, "@class");
			// In this stub every device authentication logs into the one account keyed "device",
			// so all callers share its goods and saves; GameSparks keeps an account per device id.
			if (type == ".DeviceAuthenticationRequest") return LogIn("device", null, rs);
			if (type == ".GooglePlayConnectRequest")
				return string.IsNullOrEmpty(Str(rq, "code")) ? Error(rs, "code", "NOTAUTHORIZED") : LogIn("google:" + Str(rq, "code"), Str(rq, "displayName"), rs);
			if (s_current == null) return Error(rs, "authentication", "NOTAUTHORIZED");
			JsonObject goods = s_current.goods;
			string shortCode = Str(rq, "shortCode");
			long quantity = (long?)(rq["quantity"] as JsonValue) ?? 0;
			switch (type)
			{
				case ".AccountDetailsRequest":
					rs["userId"] = s_current.userId;
					rs["displayName"] = s_current.displayName;
					rs["virtualGoods"] = goods.DeepClone();
					return rs;
				// In this stub buying adds the goods without charging anything, and currencyType
				// is ignored; GameSparks takes the good's price from the player's currency balance
				// and refuses when it is short.
				case ".BuyVirtualGoodsRequest":
				case ".ConsumeVirtualGoodRequest":
					if (string.IsNullOrEmpty(shortCode) || quantity <= 0) return Error(rs, "quantity", "INVALID");
					long owned = (long?)(goods[shortCode] as JsonValue) ?? 0;
					if (type == ".ConsumeVirtualGoodRequest") quantity = -quantity;
					if (owned + quantity < 0) return Error(rs, "items", "INSUFFICIENT_QUANTITY");
					if (owned + quantity == 0) goods.Remove(shortCode); else goods[shortCode] = owned + quantity;
					return rs;
				case ".AnalyticsRequest":
					Recorded.Add(new GSData(rq));
					return rs;
				case ".LogEventRequest":
					return LogEvent(rq, rs);
			}
			return Error(rs, "@class", "UNRECOGNISED");
		}

		static JsonObject LogEvent(JsonObject rq, JsonObject rs)
		{
			JsonObject script = new JsonObject();
			rs["scriptData"] = script;
			JsonObject items = s_current.items;
			string itemName = Str(rq, "ITEM_NAME");
			switch (Str(rq, "eventKey"))
			{
				case "SAVE_PLAYER":
					s_current.playerData = Pick(rq, "CURRENT_ROOM", "currentRoom", "CURRENT_DIFFICULTY", "currentDifficulty", "MAX_ROOM_UNLOCKED", "maxRoomUnlocked", "NEXT_ROOM", "nextRoom", "OPENED_ROOM_CHESTS", "openedRoomChests");
					break;
				case "LOAD_PLAYER":
					if (s_current.playerData != null) script["playerData"] = s_current.playerData.DeepClone();
					break;
				case "PARTY_CHANGED":
					s_current.heroParty = Pick(rq, "HERO_0", "heroSlot0", "HERO_1", "heroSlot1", "HERO_2", "heroSlot2", "HERO_3", "heroSlot3");
					break;
				case "LOAD_PARTY":
					if (s_current.heroParty != null) script["heroParty"] = s_current.heroParty.DeepClone();
					break;
				case "SAVE_ITEM_METADATA":
					if (string.IsNullOrEmpty(itemName)) return Error(rs, "ITEM_NAME", "REQUIRED");
					items[itemName] = Pick(rq, "ITEM_NAME", "itemName", "ITEM_METADATA", "metaData");
					break;
				case "LOAD_ITEM_METADATA":
					if (itemName != null && items[itemName] != null) script["itemData"] = items[itemName].DeepClone();
					break;
				default:
					Recorded.Add(new GSData(rq));
					break;
			}
			return rs;
		}

		static JsonObject LogIn(string login, string displayName, JsonObject rs)
		{
			Player player;
			bool isNew = !s_players.TryGetValue(login, out player);
			if (isNew) s_players[login] = player = new Player { userId = (s_players.Count + 1).ToString("x24"), displayName = displayName };
			s_current = player;
			rs["authToken"] = Guid.NewGuid().ToString();
			rs["displayName"] = player.displayName;
			rs["newPlayer"] = isNew;
			rs["userId"] = player.userId;
			return rs;
		}

		static JsonObject Pick(JsonObject rq, params string[] names)
		{
			JsonObject o = new JsonObject();
			for (int i = 0; i < names.Length; i += 2) o[names[i + 1]] = rq[names[i]] == null ? null : rq[names[i]].DeepClone();
			return o;
		}

		static string Str(JsonObject o, string key) { JsonValue v = o[key] as JsonValue; string s; return v != null && v.TryGetValue(out s) ? s : null; }

		static JsonObject Error(JsonObject rs, string key, string message) { rs["error"] = new JsonObject { [key] = message }; return rs; }
	}
}
