/*
 * Caches a player's instance-scoped data in separate string and int dictionaries, backed by Player
 * storage under keys prefixed with "Instance.". Reads go through TryGet, which loads a missing key
 * from storage on first access and keeps it cached. LoadAll resets the cache and preloads two int
 * keys, and SaveAll writes every cached entry back.
 */
using System;
using System.Collections.Generic;


namespace SelviTor.Engine.Impl{
    /// <summary>
    /// per instance low level save data.
    /// </summary>
    public class PlayerInstanceSaveData{
        private Player player;
        internal PlayerInstanceSaveData(Player player){
            this.player = player;
            Init();
        }
        internal Dictionary<string, string> stringDatas {get; private set;}
        internal Dictionary<string, int> intDatas {get; private set;}

        /// <summary>
        /// Replaces both dictionaries, so any cached value that has not been saved is lost,
        /// including when this is called from LoadAll.
        /// </summary>
        internal void Init() {
            stringDatas = new Dictionary<string, string>();
            intDatas = new Dictionary<string, int>();
        }
        public void LoadAll(){
            Init();
            LoadInstanceDataInt("SelectedMainDoor");
            LoadInstanceDataInt("SelectedDungeon");
       }
       public void SaveAll() {
            // Writes every cached entry, including ones that were only loaded and never changed.
            foreach(var v in stringDatas){
                SaveInstanceData<string>(v.Key, v.Value);
            }
            foreach(var v in intDatas){
                SaveInstanceData<int>(v.Key, v.Value);
            }
       }
       public bool TryGetStringData(string key, out string data){
            if (!stringDatas.TryGetValue(key, out data)){
                // maybe the data is not loaded
                LoadInstanceDataString(key);
                if (!stringDatas.TryGetValue(key, out data)){
                    data = string.Empty;
                    return false;
                }
            }
            return true;
       }
       public bool TryGetIntData(string key, out int data){
            if (!intDatas.TryGetValue(key, out data)){
                // maybe the data is not loaded
                LoadInstanceDataInt(key);
                if (!intDatas.TryGetValue(key, out data)){
                    data = 0;
                    return false;
                }
            }
            return true;
       }
       private void LoadInstanceDataString(string key){
            // The fetched value is stored under the bare key without the prefix, so later lookups
            // hit the cache instead of storage.
            var res = player.LoadPlayerDataString($"Instance.{key}");
            stringDatas[key] = res;
       }
       private void LoadInstanceDataInt(string key){
            // Passes 0 as the second argument to LoadPlayerDataInt, and the value it returns is
            // cached under the bare key.
            var res = player.LoadPlayerDataInt($"Instance.{key}", 0);
            intDatas[key] = res;
       }
       private void SaveInstanceData<T>(string key, T data) where T: IConvertible, IComparable{
            player.SavePlayerData<T>($"Instance.{key}", data);
       }
    }
}
