/*
 * Empty base type for client messages; SkipEvent derives from it without adding any data.
 */
using SelviTor.Engine;
using SelviTor.Utility;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using SelviTor.Client.Battle;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;

namespace SelviTor.Client.Messages
{
    public class ClientEvent
    {
        public ClientEvent()
        {
        }
    }
}
