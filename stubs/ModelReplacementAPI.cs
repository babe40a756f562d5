/*
 * Stand-in for the ModelReplacementAPI mod, which no package registry serves; the game is not
 * rebuilt. It keeps the registrations, and its game's part, PutOnSuit, puts a suit on a player:
 * it creates the body replacement registered for that suit, or else the default one, if any.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModelReplacement
{
    public static class ModelReplacementAPI
    {
        // Suit names are compared without regard to case.
        private static readonly Dictionary<string, Type> suits = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static Type defaultType;

        public static void RegisterSuitModelReplacement(string suitNameToReplace, Type type) {
            if (suits.ContainsKey(suitNameToReplace))
                throw new InvalidOperationException("the suit \"" + suitNameToReplace + "\" already has a body replacement");
            suits[suitNameToReplace] = type;
        }

        public static void RegisterModelReplacementDefault(Type type) { defaultType = type; }

        // The game's call: returns the body replacement of a player who puts on the suit, or null.
        public static BodyReplacementBase PutOnSuit(string suit) {
            Type type = suits.TryGetValue(suit, out Type t) ? t : defaultType;
            if (type == null) return null;
            var body = (BodyReplacementBase)Activator.CreateInstance(type);
            body.Model = body.Load();
            return body;
        }
    }

    public abstract class BodyReplacementBase : MonoBehaviour
    {
        // The model that LoadAssetsAndReturnModel returned; null when it found none.
        public GameObject Model { get; internal set; }

        protected abstract GameObject LoadAssetsAndReturnModel();

        internal GameObject Load() => LoadAssetsAndReturnModel();
    }
}
