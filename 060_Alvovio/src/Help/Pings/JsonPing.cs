using System.Collections.Generic;
using Alvovio.Diag.Reporting;
using Newtonsoft.Json;

namespace Alvovio.Help.Pings
{
    /// <summary>
    /// A ping that carries Data as JSON in its "json" parameter; Module is the name of T.
    /// </summary>
    public class JsonPing<T> : Ping
    {
        public JsonPing(T data)
        {
            Data = data;
            Module = typeof(T).Name;
        }

        public T Data { get; private set; }

        public override void Send()
        {
            var json = new Parameter("json", JsonConvert.SerializeObject(Data));
            ParameterList.Add(json);
            try
            {
                base.Send();
            }
            finally
            {
                ParameterList.Remove(json);
            }
        }
    }

    /// <summary>
    /// Sends data as a JsonPing of its own type.
    /// </summary>
    public static class JsonPing
    {
        public static void Send<T>(T data)
        {
            new JsonPing<T>(data).Send();
        }

        public static void SendSecure<T>(T data)
        {
            new JsonPing<T>(data) { UseHttps = true }.Send();
        }

        /// <summary>
        /// A new TTarget holding the values of the source's public properties that it has under the
        /// same name and type.
        /// </summary>
        public static TTarget Copy<TTarget, TSource>(TSource source) where TTarget : new()
        {
            var target = new TTarget();
            foreach (var to in typeof(TTarget).GetProperties())
            {
                var from = typeof(TSource).GetProperty(to.Name);
                if (to.CanWrite && from != null && from.CanRead && from.GetIndexParameters().Length == 0
                    && to.PropertyType.IsAssignableFrom(from.PropertyType))
                    to.SetValue(target, from.GetValue(source, null), null);
            }
            return target;
        }
    }

    /// <summary>
    /// A ping of a list that items are added to until it is sent.
    /// </summary>
    public class JsonListPing<TSource, TItem> : JsonPing<TSource> where TSource : class, IJsonList<TItem>, new()
    {
        public JsonListPing() : base(new TSource())
        {
            if (Data.List == null)
                Data.List = new List<TItem>();
        }

        public void Add(TItem item)
        {
            lock (Data)
                Data.List.Add(item);
        }

        public override void Send()
        {
            lock (Data)
                base.Send();
        }
    }
}
