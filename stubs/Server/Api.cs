// Stand-in for the app's API server and the outside sign-in services behind it: every action src/WebApi.cs sends, answered from state kept in memory.
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ZALDATIA.Server
{
    class User { public int ID, Icon, CmtSeen; public string Nick, Sex, AutoID; public Dictionary<string, string> Sites = new(); }
    class Poi { public int ID, TypeID, SubTypeID, LordID; public string Name, Tel, Address; public double Lat, Lng; }
    class Feed { public int ID, Type, UserID, PoiID, Pic; public long Time; public string Msg, Source; public bool Secret; }
    class Cmt { public int ID, FeedID, UserID, ReplyTo; public long Time; public string Content; }
    class Msg { public int ID, Group, From, To; public long Time; public string Content; public bool Read; }
    class Follow { public int From, To; public bool Seen; }
    // An account of an outside sign-in service ("sdo" for site and SDO names, "sina"); UserID 0 = not yet activated here.
    class Account { public string Pwd; public int UserID; }

    class Api
    {
        // Experience given at a place, per action.
        const int EXP_CHECKIN = 5, EXP_RECORD = 2, EXP_PHOTO = 3, EXP_NEW_POI = 10;
        static readonly Dictionary<int, string> TypeNames = new() { { 1, "文化教育" }, { 20, "办公住宿" }, { 25, "政府机关" }, { 32, "路桥设施" },
            { 40, "交通运输" }, { 49, "生活服务" }, { 72, "美食餐饮" }, { 96, "运动健身" }, { 113, "酒店宾馆" }, { 123, "购物场所" }, { 142, "休闲娱乐" }, { 159, "旅游景点" } };
        // The sites a user's check-ins can be synced to (bindSyncSite), with their shown names.
        static readonly Dictionary<string, string> SyncSites = new() { { "sina", "新浪微博" } };
        static readonly JsonSerializerOptions json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // The newest version of the app and the oldest one still served (--newest, --oldest); unset = the version the app sends.
        readonly string newest, oldest;
        public Api(string newest, string oldest) { this.newest = newest; this.oldest = oldest; }

        // Ids 10001 and 10002 are the app's own accounts (no follow button), so ids start after them.
        int seq = 10002;
        readonly Dictionary<int, User> users = new();
        // User 0, the system: it sends notices, in a conversation that takes no reply.
        readonly User system = new() { Nick = "系统消息" };
        readonly Dictionary<string, User> sessions = new();
        readonly Dictionary<string, Account> outside = new();
        readonly Dictionary<string, (string Key, string SnKey)> tickets = new();
        readonly Dictionary<int, Poi> pois = new();
        readonly Dictionary<(int Poi, int User), int> exp = new();
        readonly List<Feed> feeds = new();
        readonly List<Cmt> cmts = new();
        readonly List<Msg> msgs = new();
        readonly Dictionary<(int, int), int> groups = new();
        readonly List<Follow> follows = new();
        readonly List<(int UserID, string Content, long Time)> feedbacks = new();
        readonly Dictionary<int, byte[]> pics = new() { { 0, BlankPng(100) } };

        // The request being answered (requests are answered one at a time under the lock).
        Dictionary<string, string> q;
        string host;
        long now;

        public async Task Handle(HttpContext c)
        {
            byte[] body = null;
            if (HttpMethods.IsPost(c.Request.Method))
            {
                var ms = new MemoryStream();
                await c.Request.Body.CopyToAsync(ms);
                body = ms.ToArray();
            }
            object reply;
            lock (this)
            {
                q = c.Request.Query.ToDictionary(p => p.Key, p => p.Value.ToString());
                host = "http://" + c.Request.Host;
                now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                reply = Dispatch(body, c.Request.ContentType);
            }
            c.Response.ContentType = "application/json; charset=utf-8";
            await c.Response.WriteAsync(JsonSerializer.Serialize(reply, json));
        }

        public IResult Picture(string name)
        {
            lock (this)
                return pics.TryGetValue(int.TryParse(name.Split('.')[0], out var id) ? id : -1, out var b)
                    ? Results.Bytes(b, id == 0 ? "image/png" : "image/jpeg") : Results.NotFound();
        }

        object Dispatch(byte[] body, string ctype)
        {
            string act = Q("do");
            switch (act)
            {
                case "regSiteUser": return RegSite();
                case "loginSiteUserMagic2": case "loginSdoUser": return Login("sdo");
                case "loginSinaUser": return Login("sina");
                case "regSdoUser": return Reg("sdo");
                case "regSinaUser": return Reg("sina");
                case "checkVersion": return CheckVersion();
            }
            var me = sessions.GetValueOrDefault(Q("sessID")) ?? users.Values.FirstOrDefault(u => u.AutoID == Q("autoID"));
            if (me == null) return Fail("103", "请先登录");
            var poi = pois.GetValueOrDefault(Int("poiID"));
            var user = users.GetValueOrDefault(Int("userID"));
            switch (act)
            {
                case "getNearPoiList":
                    return Ok(D("loc", D("lat", Q("lat"), "lng", Q("lng")), "pois", pois.Values.OrderBy(Dist).Take(Int("count")).Select(p => PoiD(p, me)).ToList()));
                case "searchPoi":
                    string k = Q("kWord");
                    return Ok(D("pois", pois.Values.Where(p => p.Name.Contains(k, StringComparison.OrdinalIgnoreCase) || p.Address.Contains(k, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(Dist).Take(Int("count")).Select(p => PoiD(p, me)).ToList()));
                case "addPoi":
                    poi = new Poi { ID = ++seq, Name = Q("poiName"), TypeID = Int("typeID"), SubTypeID = Int("subTypeID"), Tel = Q("phone"), Address = Q("address"), Lat = Num("lat"), Lng = Num("lng") };
                    pois[poi.ID] = poi;
                    AddFeed(me, poi, 19, "");
                    var added = PoiD(poi, me);
                    added["exp"] = Gain(me, poi, EXP_NEW_POI)["exp"];
                    return Ok(added);
            }
            if (poi == null && q.ContainsKey("poiID")) return Fail("120", "地点不存在");
            if (user == null && q.ContainsKey("userID") && act != "getMsgGroupList" && act != "getCmtMeList") return Fail("121", "用户不存在");
            switch (act)
            {
                case "getPoi":
                    var d = PoiD(poi, me);
                    d["lord"] = Lord(poi);
                    return Ok(d);
                case "checkIn":
                    AddFeed(me, poi, 4, Q("content"), secret: Q("privacy") == "1");
                    return Ok(Gain(me, poi, EXP_CHECKIN));
                case "createRecord":
                    AddFeed(me, poi, 11, Q("content"));
                    return Ok(Gain(me, poi, EXP_RECORD));
                case "uploadPhoto":
                    AddFeed(me, poi, 11, Q("content"), pic: Store(Part(body, ctype)));
                    return Ok(Gain(me, poi, EXP_PHOTO));
                case "uploadUserIcon":
                    me.Icon = Store(Part(body, ctype));
                    return Ok(D("icon35", Icon(me), "icon100", Icon(me)));
                case "getAttenFeedList":
                    // My newest feed is pinned on top of the first page; the rest are mine and those of the users I follow.
                    var top = feeds.LastOrDefault(f => f.UserID == me.ID);
                    var atten = Cursor(feeds.Where(f => f != top && (f.UserID == me.ID || Follows(me.ID, f.UserID))), me);
                    if (top != null && Int("startID") == 0)
                    {
                        var t = FeedD(top);
                        t["top"] = "1";
                        ((List<Dictionary<string, object>>)((Dictionary<string, object>)atten["data"])["feeds"]).Insert(0, t);
                    }
                    return atten;
                case "getPoiFeedList2": return Cursor(feeds.Where(f => f.PoiID == poi.ID), me);
                case "getUserFeedList2": return Cursor(feeds.Where(f => f.UserID == user.ID), me);
                case "getFeedCmtList":
                    return Paged(cmts.Where(c => c.FeedID == Int("feedID")).Reverse(), CmtD, "comments");
                case "sendCmt":
                    var feed = feeds.Find(f => f.ID == Int("feedID"));
                    if (feed == null) return Fail("122", "动态不存在");
                    var cmt = new Cmt { ID = ++seq, FeedID = feed.ID, UserID = me.ID, Content = Q("content"), Time = now, ReplyTo = cmts.Find(c => c.ID == Int("cmtID"))?.UserID ?? 0 };
                    cmts.Add(cmt);
                    return Ok(D("cmtID", cmt.ID));
                case "getCmtMeList":
                    var toMe = Paged(CmtsTo(me).Reverse(), CmtD, "comments");
                    me.CmtSeen = seq;
                    return toMe;
                case "getUser": return Ok(UserD(user, me, user == me ? Q("sessID") : null));
                case "addAtten":
                    if (user == me) return Fail("123", "不能关注自己");
                    if (!Follows(me.ID, user.ID)) follows.Add(new Follow { From = me.ID, To = user.ID });
                    return Ok(D());
                case "rmAtten":
                    follows.RemoveAll(f => f.From == me.ID && f.To == user.ID);
                    return Ok(D());
                case "getAttenList": return Paged(follows.Where(f => f.From == user.ID).Reverse().ToList(), f => RelD(users[f.To], me));
                case "getFansList":
                    var fans = Paged(follows.Where(f => f.To == user.ID).Reverse().ToList(), f => RelD(users[f.From], me));
                    if (user == me) follows.ForEach(f => f.Seen |= f.To == me.ID);
                    return fans;
                case "getTerritoryList":
                    return Paged(pois.Values.Where(p => p.LordID == user.ID),
                        p => D("poiID", p.ID, "poiName", p.Name, "typeID", p.TypeID, "subTypeID", p.SubTypeID, "exp", Exp(p, user.ID)));
                case "getStampList": return Ok(D("typeStamps", Stamps(user)));
                case "getMsgGroupList":
                    return Paged(msgs.Where(m => m.From == me.ID || m.To == me.ID).GroupBy(m => m.Group).Select(g => g.Last()).OrderByDescending(m => m.ID), m =>
                    {
                        var peer = users.GetValueOrDefault(m.From == me.ID ? m.To : m.From, system);
                        return D("msgGroupID", m.Group, "userID", peer.ID, "nickName", peer.Nick, "icon35", Icon(peer), "lastMsg", m.Content, "lastMsgTime", m.Time,
                            "newMsgCount", msgs.Count(x => x.Group == m.Group && x.To == me.ID && !x.Read));
                    }, "msgGroups");
                case "getMsgGroupDetail":
                    var group = msgs.Where(m => m.Group == Int("msgGroupID") && (m.From == me.ID || m.To == me.ID)).Reverse().ToList();
                    var detail = Paged(group, m => D("msgID", m.ID, "senderID", m.From, "recvID", m.To, "content", m.Content, "sendTime", m.Time,
                        "newFlag", m.To == me.ID && !m.Read ? "1" : "0"), "msgs");
                    group.ForEach(m => m.Read |= m.To == me.ID);
                    return detail;
                case "sendMsg":
                    var to = users.GetValueOrDefault(Int("recvID"));
                    if (to == null) return Fail("121", "用户不存在");
                    var msg = Send(me, to, Q("content"));
                    return Ok(D("msgID", msg.ID, "msgGroupID", msg.Group));
                case "bindSyncSite":
                    me.Sites[Q("site")] = Q("name");
                    return Ok(D("site", Q("site"), "name", Q("name"), "isBind", "1"));
                case "feedBack":
                    feedbacks.Add((me.ID, Q("content"), now));
                    return Ok(D());
            }
            return Fail("404", "未知的操作 " + act);
        }

        #region 帐号：站内帐号与外部登录服务

        // A name the outside service has not seen becomes a new outside account that must be activated (104, ticket sn/snKey).
        object Login(string service)
        {
            string key = service + "/" + Q("name");
            if (!outside.TryGetValue(key, out var a)) outside[key] = a = new Account { Pwd = Q("pwd") };
            else if (a.Pwd != Q("pwd")) return Fail("143", "帐号或密码错误");
            if (a.UserID != 0) return SignIn(users[a.UserID]);
            string sn = (++seq).ToString(), snKey = Guid.NewGuid().ToString("N");
            tickets[sn] = (key, snKey);
            return Fail("104", "帐号需要激活", D("sn", sn, "snKey", snKey));
        }

        // regSdoUser / regSinaUser: the activation ticket of a login answered 104 turns the outside account into an app account.
        object Reg(string service)
        {
            string key = service + "/" + Q("ptid");
            if (!tickets.TryGetValue(Q("sn"), out var t) || t.SnKey != Q("snKey") || t.Key != key || outside[key].Pwd != Q("ptpwd"))
                return Fail("142", "激活信息有误");
            tickets.Remove(Q("sn"));
            var u = NewUser();
            outside[key].UserID = u.ID;
            return SignIn(u);
        }

        object RegSite()
        {
            string key = "sdo/" + Q("name");
            if (outside.ContainsKey(key)) return Fail("141", "该帐号已被注册");
            var u = NewUser();
            outside[key] = new Account { Pwd = Q("pwd"), UserID = u.ID };
            return SignIn(u);
        }

        User NewUser()
        {
            var u = new User { ID = ++seq, Nick = Q("nickName"), Sex = Q("sex"), AutoID = Guid.NewGuid().ToString("N") };
            users[u.ID] = u;
            return u;
        }

        // Every sign-in opens a new session; earlier ones stay valid while the server runs.
        object SignIn(User u)
        {
            string sess = Guid.NewGuid().ToString("N");
            sessions[sess] = u;
            return Ok(UserD(u, u, sess));
        }

        #endregion

        #region 游戏规则：经验、地主、领地、游票

        // The lord of a place is the user with the most experience there (a tie keeps the lord).
        // expDiff: how far I am behind the lord; a lord who already held the place hears the lead over the next user (0 = just became lord).
        Dictionary<string, object> Gain(User me, Poi p, int n)
        {
            bool held = p.LordID == me.ID;
            exp[(p.ID, me.ID)] = Exp(p, me.ID) + n;
            if (Exp(p, me.ID) > Exp(p, p.LordID))
            {
                if (p.LordID != 0) Send(system, users[p.LordID], me.Nick + "成为了" + p.Name + "的新地主");
                p.LordID = me.ID;
                AddFeed(me, p, 18, "");
            }
            int diff = held ? Exp(p, me.ID) - exp.Where(e => e.Key.Poi == p.ID && e.Key.User != me.ID).Select(e => e.Value).DefaultIfEmpty().Max()
                : Exp(p, p.LordID) - Exp(p, me.ID);
            return D("exp", n, "expDiff", diff, "expTotal", Exp(p, me.ID), "lord", Lord(p));
        }

        int Exp(Poi p, int userID) => exp.GetValueOrDefault((p.ID, userID));

        Dictionary<string, object> Lord(Poi p) =>
            p.LordID == 0 ? null : D("userID", p.LordID, "nickName", users[p.LordID].Nick, "icon35", Icon(users[p.LordID]), "expr", Exp(p, p.LordID));

        // One stamp per place type, counting the user's check-ins at places of that type.
        List<Dictionary<string, object>> Stamps(User u) =>
            feeds.Where(f => f.UserID == u.ID && f.Type == 4).GroupBy(f => pois[f.PoiID].TypeID).Select(g =>
            {
                string name = TypeNames.GetValueOrDefault(g.Key, "其他");
                return D("type", g.Key, "typeName", name, "senior", new List<object>(), "base", new List<object> {
                    D("stampID", g.Key, "stampName", name, "stampTotal", g.Count(), "stampDesc", "在" + name + "类地点签到" + g.Count() + "次", "imgUrl", Pic(0), "imgUrl160", Pic(0)) });
            }).ToList();

        #endregion

        #region 回复的数据

        Dictionary<string, object> UserD(User u, User me, string sess)
        {
            var last = feeds.LastOrDefault(f => f.UserID == u.ID && f.Type == 4);
            var d = D("userID", u.ID, "nickName", u.Nick, "sex", u.Sex, "icon35", Icon(u), "icon100", Icon(u), "attenRt", Follows(me.ID, u.ID) ? "1" : "0",
                "lastCheckIn", last == null ? null : D("poiID", last.PoiID, "poiName", pois[last.PoiID].Name), "poiName", last == null ? "" : pois[last.PoiID].Name,
                "ownPoiCount", pois.Values.Count(p => p.LordID == u.ID), "stampCount", Stamps(u).Count,
                "attenCount", follows.Count(f => f.From == u.ID), "fansCount", follows.Count(f => f.To == u.ID),
                "fansNew", follows.Count(f => f.To == u.ID && !f.Seen), "msgNew", msgs.Count(m => m.To == u.ID && !m.Read), "cmtNew", CmtsTo(u).Count(c => c.ID > u.CmtSeen));
            if (sess != null)
            {
                d["sessID"] = sess;
                d["autoID"] = u.AutoID;
                d["syncSites"] = SyncSites.Select(x => D("site", x.Key, "chname", x.Value, "isBind", u.Sites.ContainsKey(x.Key) ? "1" : "0")).ToList();
            }
            return d;
        }

        // flag: 1 = I follow them, 2 = they follow me, 3 = both.
        Dictionary<string, object> RelD(User u, User me) =>
            D("userID", u.ID, "nickName", u.Nick, "icon35", Icon(u), "flag", (Follows(me.ID, u.ID) ? 1 : 0) + (Follows(u.ID, me.ID) ? 2 : 0));

        Dictionary<string, object> PoiD(Poi p, User me)
        {
            var checkIns = feeds.Where(f => f.PoiID == p.ID && f.Type == 4).ToList();
            return D("poiID", p.ID, "poiName", p.Name, "typeID", p.TypeID, "subTypeID", p.SubTypeID, "address", p.Address, "tel", p.Tel, "lat", p.Lat, "lng", p.Lng,
                "checkInCount", checkIns.Select(f => f.UserID).Distinct().Count(), "distance", (int)Dist(p),
                "isUsual", checkIns.Any(f => f.UserID == me.ID) ? "1" : "0", "actType", "0");
        }

        Dictionary<string, object> FeedD(Feed f)
        {
            var u = users[f.UserID];
            var urls = f.Pic == 0 ? new List<string>() : new List<string> { Pic(f.Pic) };
            return D("feedID", f.ID, "time", f.Time, "type", f.Type, "userID", u.ID, "nickName", u.Nick, "icon35", Icon(u), "poiID", f.PoiID, "poiName", pois[f.PoiID].Name,
                "msg", f.Msg, "descs", new List<string>(), "minPicUrls", urls, "maxPicUrls", urls, "cmtCount", cmts.Count(c => c.FeedID == f.ID),
                "source", f.Source, "flag", "1", "secret", f.Secret ? "1" : "0");
        }

        Dictionary<string, object> CmtD(Cmt c)
        {
            var u = users[c.UserID];
            return D("cmtID", c.ID, "targetID", c.FeedID, "userID", u.ID, "nickName", u.Nick, "icon35", Icon(u), "cmtTime", c.Time, "cmtContent", c.Content,
                "targetUserID", c.ReplyTo == 0 ? "" : c.ReplyTo.ToString(), "targetUserName", c.ReplyTo == 0 ? "" : users[c.ReplyTo].Nick);
        }

        #endregion

        #region 状态

        void AddFeed(User me, Poi p, int type, string msg, bool secret = false, int pic = 0) =>
            feeds.Add(new Feed { ID = ++seq, Type = type, UserID = me.ID, PoiID = p.ID, Msg = msg, Time = now, Source = Q("ct"), Secret = secret, Pic = pic });

        // Each pair of users has one conversation.
        Msg Send(User from, User to, string content)
        {
            var pair = (Math.Min(from.ID, to.ID), Math.Max(from.ID, to.ID));
            if (!groups.ContainsKey(pair)) groups[pair] = ++seq;
            var msg = new Msg { ID = ++seq, Group = groups[pair], From = from.ID, To = to.ID, Content = content, Time = now };
            msgs.Add(msg);
            return msg;
        }

        bool Follows(int from, int to) => follows.Any(f => f.From == from && f.To == to);

        // Comments on my feeds and replies to my comments, by others.
        IEnumerable<Cmt> CmtsTo(User u) => cmts.Where(c => c.UserID != u.ID && (feeds.Find(f => f.ID == c.FeedID).UserID == u.ID || c.ReplyTo == u.ID));

        int Store(byte[] picture)
        {
            pics[++seq] = picture;
            return seq;
        }

        string Pic(int id) => host + (id == 0 ? "/p/0.png" : "/p/" + id + ".jpg");

        string Icon(User u) => Pic(u.Icon);

        // Metres from the position the request sent (0 without one).
        double Dist(Poi p)
        {
            if (!q.ContainsKey("lat")) return 0;
            double r = Math.PI / 180, la1 = Num("lat") * r, la2 = p.Lat * r;
            double a = Math.Pow(Math.Sin((la2 - la1) / 2), 2) + Math.Cos(la1) * Math.Cos(la2) * Math.Pow(Math.Sin((p.Lng - Num("lng")) * r / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }

        #endregion

        // 202: older than the oldest served, so the app stops; 201: a newer version, the app goes on; 100: up to date.
        object CheckVersion()
        {
            var v = Version.TryParse(Q("v"), out var parsed) ? parsed : new Version(0, 0);
            if (oldest != null && v < Version.Parse(oldest)) return Fail("202", "当前版本" + Q("v") + "已停止使用，请升级到" + (newest ?? oldest));
            if (newest != null && v < Version.Parse(newest)) return Fail("201", "有新版本" + newest + "，建议升级");
            return Ok(D());
        }

        #region 请求与回复

        string Q(string key) => q.GetValueOrDefault(key, "");
        int Int(string key) => int.TryParse(Q(key), out var n) ? n : 0;
        double Num(string key) => double.TryParse(Q(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0;

        // The client reads every scalar as a string.
        static Dictionary<string, object> D(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2)
                d[(string)kv[i]] = kv[i + 1] is int or long or double ? Convert.ToString(kv[i + 1], CultureInfo.InvariantCulture) : kv[i + 1];
            return d;
        }

        static Dictionary<string, object> Ok(object data, bool? hasNext = null)
        {
            var r = D("response", "100", "message", "", "data", data);
            if (hasNext != null) r["hasNext"] = hasNext.Value ? "1" : "0";
            return r;
        }

        static Dictionary<string, object> Fail(string code, string message, object data = null) => D("response", code, "message", message, "data", data);

        // Lists paged by start = a page index; data is the bare list, or an object holding it under key.
        Dictionary<string, object> Paged<T>(IEnumerable<T> all, Func<T, Dictionary<string, object>> item, string key = null)
        {
            var list = all.ToList();
            int start = Int("start"), size = Int("pageSize");
            var page = list.Skip(start * size).Take(size).Select(item).ToList();
            return Ok(key == null ? page : D(key, page), list.Count > (start + 1) * size);
        }

        // Feed lists, newest first, continued after the feed startID (0 = from the newest); secret feeds only to their writer.
        Dictionary<string, object> Cursor(IEnumerable<Feed> all, User me)
        {
            int startID = Int("startID"), size = Int("pageSize");
            var list = all.Where(f => (!f.Secret || f.UserID == me.ID) && (startID == 0 || f.ID < startID)).Reverse().ToList();
            return Ok(D("feeds", list.Take(size).Select(FeedD).ToList()), list.Count > size);
        }

        // The one file of a multipart body; the client ends its lines with LF only.
        static byte[] Part(byte[] body, string ctype)
        {
            var span = body.AsSpan();
            int lf = span.IndexOf("\n\n"u8), crlf = span.IndexOf("\r\n\r\n"u8);
            int start = crlf >= 0 && (lf < 0 || crlf < lf) ? crlf + 4 : lf + 2;
            int stop = span.LastIndexOf(Encoding.ASCII.GetBytes("--" + ctype.Substring(ctype.IndexOf("boundary=") + 9))) - 1;
            if (body[stop - 1] == '\r') stop--;
            return body[start..stop];
        }

        // The default user picture: a grey square PNG.
        static byte[] BlankPng(int size)
        {
            var raw = new byte[size * (size + 1)];
            for (int i = 0; i < raw.Length; i++) raw[i] = (byte)(i % (size + 1) == 0 ? 0 : 0xCC);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, size);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), size);
            ihdr[8] = 8; // 8-bit greyscale
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var n = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(n, data.Length);
            s.Write(n);
            s.Write(b);
            uint crc = 0xFFFFFFFF;
            foreach (var x in b)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            BinaryPrimitives.WriteUInt32BigEndian(n, ~crc);
            s.Write(n);
        }

        #endregion
    }
}
