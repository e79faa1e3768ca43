using SelviTor.Client.Dungeon;
using SelviTor.Engine;
using SelviTor.Messages;
using SelviTor.Messages.Cms;
using SelviTor.Messages.Cms.Battle;
using SelviTor.Utility;
using Frontiers;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using Zios;
using SelviTor.Client.Battle;
using SelviTor.Attributes;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;

namespace SelviTor.Client.Messages
{
    /// <summary>
    /// Empty base for client-side event types.
    /// </summary>
    public class ClientEvent
    {
        public ClientEvent()
        {
        }
    }
}
