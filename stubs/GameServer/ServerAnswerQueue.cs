// Part of the game server stand-in (no counterpart in the game): hands the answers of ServerConnector's requests to the
// game in the Update of the frame after the request, as answers from the network come in Unity (the connector itself
// is no MonoBehaviour). It lives on a GameObject of its own that level loads keep.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Connection
{
    internal class ServerAnswerQueue : MonoBehaviour
    {
        private readonly Queue<Action> answers = new Queue<Action>();

        public static ServerAnswerQueue Create()
        {
            var gameObject = new GameObject("ServerConnector");
            DontDestroyOnLoad(gameObject);
            return gameObject.AddComponent<ServerAnswerQueue>();
        }

        public void Add(Action answer)
        {
            answers.Enqueue(answer);
        }

        private void Update()
        {
            // answers to requests made by these callbacks wait for the next frame
            for (int count = answers.Count; count > 0; count--)
            {
                Action answer = answers.Dequeue();
                try
                {
                    answer();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
