/*
 * Posts a puzzle rating and always reports back through onPuzzleRateCallback, even when the
 * request fails.
 */
using Entities;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Providers
{
    public class PuzzleRateProvider : MonoBehaviour
    {
        public delegate void RatePuzzleResultMethod(Response response);

        public Rest Rest;

        public event RatePuzzleResultMethod onPuzzleRateCallback;

        public void RatePuzzle(int puzzleId, int rate)
        {
            Debug.Log("Rating puzzle:" + puzzleId);

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("PuzzleId", puzzleId.ToString());
            data.Add("Rate", rate.ToString());

            Rest.POST("PuzzleRate/Add", data, RatePuzzleCallback);
        }

        private void RatePuzzleCallback(string response, bool success, bool loginRequired)
        {
            // On failure no message box is shown. Subscribers get a default-constructed Response
            // in place of the parsed reply, so the event fires on both outcomes.
            Response addRateResponse = success ? JsonMapper.ToObject<Response>(response) : new Response();
            if (onPuzzleRateCallback != null)
            {
                onPuzzleRateCallback(addRateResponse);
            }
        }
    }
}
