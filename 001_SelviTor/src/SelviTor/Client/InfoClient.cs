/*
 * Shows one info popup at a time over a target transform. Every InstantiateInfo overload funnels
 * into the four-argument version. That version toggles the popup off when the same info is
 * requested again, closes any open popup, reads InfoData from the game engine, chooses a prefab,
 * side and layout, and fills the description. CurrentInfoId and currentInfoObject always change
 * together to describe the open popup, and CloseCurrentInfo plays its Close animation and clears
 * both. Instance finds the scene's InfoClient on first access and caches it.
 */
using SelviTor.Engine;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.UI;
using SelviTor.UI;

namespace SelviTor.Client
{
    public class InfoClient : MonoBehaviour
    {
        static InfoClient _instance = null;
        internal ClientHandler clientHandler { get { return ClientHandler.Instance; } }
        internal Engine.IGame gameEngine
        { 
            get 
            { 
                return clientHandler.GameEngine;
            }
        }
        /// <summary>
        /// Reports only the cached reference and never searches the scene, so it stays false until
        /// Instance has been read at least once.
        /// </summary>
        public static bool HasInstance { get { return _instance != null; } }
        public static InfoClient Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = FindObjectOfType<InfoClient>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Empty means no popup is open. CloseCurrentInfo uses it as its early-exit check.
        /// </summary>
        public InfoDataId CurrentInfoId = InfoDataId.Empty;
        GameObject currentInfoObject;

        public bool TryGetInfoData(InfoDataId infoDataId, out Engine.InfoData infoData) 
        {
            return gameEngine.TryGetInfoData(infoDataId, out infoData);   
        }

        public void ProcessTouch()
        {
            CloseCurrentInfo();
        }

        public void InstantiateInfo(InfoDataId infoDataId, GameObject targetObject, object[] descriptionVariables = null)
        {
            InstantiateInfo(infoDataId, targetObject.transform, Vector2.zero, descriptionVariables);
        }

        public void InstantiateInfo(InfoDataId infoDataId, GameObject targetObject, Vector2 pivotOffset, object[] descriptionVariables = null)
        {
            InstantiateInfo(infoDataId, targetObject.transform, pivotOffset, descriptionVariables);
        }

        public void InstantiateInfo(InfoDataId infoDataId, Transform target, object[] descriptionVariables = null)
        {
            InstantiateInfo(infoDataId, target, Vector2.zero, descriptionVariables);
        }

        /// <summary>
        /// Only the info id is compared, not the target, so requesting the open id again from any
        /// target closes it. An empty id also just closes.
        /// </summary>
        public void InstantiateInfo(InfoDataId infoDataId, Transform target, Vector2 pivotOffset, object[] descriptionVariables)
        {
            // Already an info for the same target is active, close it
            if (infoDataId == CurrentInfoId || infoDataId.IsEmpty())
            {
                CloseCurrentInfo();
                return;
            }

            // The open popup is closed before the data lookup, so a failed lookup leaves no popup
            // on screen.
            ProcessTouch();
            
            // Try to get info data
            if(!TryGetInfoData(infoDataId, out Engine.InfoData infoData))
            {
                return;
            }
            
            var infoContainer = transform.FindRecursiveBreadthFirst("Infos");

            // Determine position
            InfoPosition position = InfoPosition.Center;

            // Automatic places the popup above a target that sits at or below the container's
            // vertical position, and below it otherwise. When placed below, the offset's y is
            // mirrored; for example, (10, 20) becomes (10, -20).
            if(infoData.InfoPosition == InfoPosition.Automatic)
            {
                // Info is in the lower half of screen
                if(target.position.y <= infoContainer.position.y)
                {
                    position = InfoPosition.Top;
                }
                else
                {
                    position = InfoPosition.Bottom;
                    pivotOffset = new Vector2(pivotOffset.x, -pivotOffset.y);
                }
            }
            else
            {
                position = infoData.InfoPosition;
            }

            // A custom prefab is named after the info id. Otherwise the position name is used,
            // giving for example "InfoPrefab.Top".
            string prefabName = Str.Format("InfoPrefab.{0}", infoData.HasCustomPrefab ? (string)infoDataId : position.ToString());
            GameObject infoPrefab = clientHandler.GetAsset<GameObject>(prefabName, "Menu/Info/");
            GameObject infoObj = Instantiate(infoPrefab) as GameObject;
            RectTransform infoObjRect = infoObj.GetComponent<RectTransform>();

            // Parented with world position kept, then moved onto the target in world space before
            // the anchored offset is added.
            infoObjRect.SetParent(infoContainer);
            infoObjRect.position = target.position;
            infoObjRect.anchoredPosition += pivotOffset;
            infoObjRect.localScale = Vector3.one;

            Transform layout;
            // A popup at or left of the container's centre shows its right-hand layout, and one to
            // the right shows the left-hand layout. The description is then looked up inside
            // whichever layout is active.
            if(infoObjRect.position.x <= infoContainer.position.x)
            {
                infoObjRect.FindRecursiveBreadthFirst("LayoutLeft").gameObject.SetActive(false);
                layout = infoObjRect.FindRecursiveBreadthFirst("LayoutRight");                
                layout.gameObject.SetActive(true);
            }
            else
            {
                infoObjRect.FindRecursiveBreadthFirst("LayoutRight").gameObject.SetActive(false);
                layout = infoObjRect.FindRecursiveBreadthFirst("LayoutLeft");                
                layout.gameObject.SetActive(true);
            }
            
            Text description = layout.FindRecursiveBreadthFirst("Description").GetComponent<Text>();
            string descriptionVal;

            // The description is used as a format string only when variables are supplied;
            // otherwise it is shown verbatim.
            if(descriptionVariables != null)
            {
                descriptionVal = Str.Format(infoData.Description, descriptionVariables);
            }
            else
            {
                descriptionVal = infoData.Description;
            }
            
            description.text = descriptionVal;

            CurrentInfoId = infoDataId;
            currentInfoObject = infoObj;
        }

        /// <summary>
        /// Only fires the popup's Close trigger; this method does not destroy the object. It
        /// depends on currentInfoObject having been set together with CurrentInfoId.
        /// </summary>
        public void CloseCurrentInfo()
        {
            if(CurrentInfoId.IsEmpty())
            {
                return;
            }

            Animator animator = currentInfoObject.GetComponentInChildren<Animator>(true);
            animator.SetTrigger("Close");

            CurrentInfoId = InfoDataId.Empty;
            currentInfoObject = null;
        }
    }
}
