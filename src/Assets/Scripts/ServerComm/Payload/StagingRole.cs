/*
 * Base for message-handling roles that dispatch payload objects to typed HandleMessage overloads
 * through reflection. A subclass passes itself to RegisterHandlers, which maps the first parameter
 * type of each of its public instance HandleMessage methods to that method. HandleMessage(object)
 * then looks up the payload's exact runtime type and invokes the matching overload. The abstract
 * overloads make each concrete role declare a handler for every listed payload type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIMELIO.Net
{
    public abstract class StagingRole
    {
        protected Dictionary<Type, System.Reflection.MethodInfo> _messageHandlers = new Dictionary<Type, System.Reflection.MethodInfo>();

        protected StagingRole()
        {
        }

        /// <summary>
        /// Only methods declared directly on N are found, so a further subclass must call this with
        /// its own type. HandleMessage(object), declared on this base class, is never registered,
        /// and a repeated parameter type overwrites the earlier entry.
        /// </summary>
        public void RegisterHandlers<N>(N node) where N : StagingRole
        {
            var mi = typeof(N).GetMethods(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            for(int i = 0; i < mi.Length; ++i)
            {
                if (mi[i].Name == "HandleMessage")
                {
                    var parms = mi[i].GetParameters();
                    _messageHandlers[parms[0].ParameterType] = mi[i];
                }
            }
        }

        object[] _arg = new object[1];
        /// <summary>
        /// Matches the exact runtime type only, not base types, and payload must not be null.
        /// Returns true whenever a handler ran, ignoring that handler's own bool result, and
        /// returns false when no handler is registered.
        /// </summary>
        public bool HandleMessage(object payload)
        {
            var payloadType = payload.GetType();
            if (_messageHandlers.TryGetValue(payloadType, out System.Reflection.MethodInfo payloadMethod))
            {
                _arg[0] = payload;
                payloadMethod.Invoke(this, _arg);
                return true;
            }
            return false;
        }

        public abstract bool HandleMessage(Payload.Join payload);
        public abstract bool HandleMessage(Payload.CancelJoin payload);
        public abstract bool HandleMessage(Payload.CancelReadyToStart payload);
        public abstract bool HandleMessage(Payload.PlayerCanceledJoin payload);
        public abstract bool HandleMessage(Payload.SelectCharacter payload);
        public abstract bool HandleMessage(Payload.SelectCharacterVariants payload);
        public abstract bool HandleMessage(Payload.PlayerSelectedCharacter payload);
        public abstract bool HandleMessage(Payload.PlayerSelectedCharacterVariants payload);
        public abstract bool HandleMessage(Payload.ReadyToStart payload);
        public abstract bool HandleMessage(Payload.StartGame startGame);
    }
}
