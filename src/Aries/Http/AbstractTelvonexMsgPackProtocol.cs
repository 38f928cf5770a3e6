/*
 * Packs a request as a map of uuid and sessionId plus args, taken from the request's public fields
 * that carry DataMember. Enum values are sent as integers. Unpacks a response map into a fresh Res
 * by matching each key to a public field first and then to a writable property. Subclasses supply
 * the uuid and session id; convert adapts each unpacked value to its member type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using MsgPack;
using UnityEngine;

namespace Aries.Http
{
    /// <summary>
    /// MsgPackプロトコル: リクエストは uuid, sessionId と args (リクエストの DataMember フィールド) のマップ、
    /// レスポンスはレスポンスクラスのメンバー名をキーにしたマップ
    /// </summary>
    public abstract class AbstractTelvonexMsgPackProtocol : Protocol
    {
        protected abstract string GetRequestContainerUuid();

        protected abstract string GetRequestContainerSessionId();

        public override byte[] SerializeRequest<Req>(Req reqData)
        {
            var args = new Dictionary<string, object>();
            // Only public instance fields are read, so properties and unmarked fields never reach
            // args.
            foreach (var field in reqData.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!field.IsDefined(typeof(DataMemberAttribute), true))
                {
                    continue;
                }
                var value = field.GetValue(reqData);
                // The key is the field's own name. An enum is sent as its Int32 value, so a member
                // equal to 2 goes out as 2.
                args[field.Name] = value is Enum ? (object)Convert.ToInt32(value) : value;
            }

            var container = new Dictionary<string, object>();
            container["uuid"] = GetRequestContainerUuid();
            container["sessionId"] = GetRequestContainerSessionId();
            container["args"] = args;
            return new BoxingPacker().Pack(container);
        }

        public override Res DeserializeResponse<Res>(WWW resData)
        {
            // Passing true lets a non-public parameterless constructor be used.
            var response = (Res)Activator.CreateInstance(typeof(Res), true);
            var map = new BoxingPacker().Unpack(resData.bytes) as IDictionary;
            // A body that does not unpack to a map yields the default-constructed response.
            if (map == null)
            {
                return response;
            }
            foreach (DictionaryEntry entry in map)
            {
                // MessagePack keys may arrive as raw bytes, which are decoded as UTF-8 before
                // matching.
                var name = entry.Key as byte[] != null ? Encoding.UTF8.GetString((byte[])entry.Key) : entry.Key as string;
                var field = typeof(Res).GetField(name ?? string.Empty, BindingFlags.Instance | BindingFlags.Public);
                var property = typeof(Res).GetProperty(name ?? string.Empty, BindingFlags.Instance | BindingFlags.Public);
                // A field wins over a property of the same name, and keys that match neither are
                // skipped.
                if (field != null)
                {
                    field.SetValue(response, convert(entry.Value, field.FieldType));
                }
                else if (property != null && property.CanWrite)
                {
                    property.SetValue(response, convert(entry.Value, property.PropertyType), null);
                }
            }
            return response;
        }

        private static object convert(object value, Type type)
        {
            if (value == null)
            {
                // A null value becomes the type's default, so an int member gets 0.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (value is byte[] && type == typeof(string))
            {
                return Encoding.UTF8.GetString((byte[])value);
            }
            // Enums are rebuilt from their Int32 value, the reverse of the packing step.
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt32(value));
            }
            return Convert.ChangeType(value, type);
        }
    }
}
