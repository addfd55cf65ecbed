/*
 * Serializable fields for one cross-promotion asset: an id, file path and URL, tracking strings, a
 * format string and the game it promotes.
 */
using System;

namespace Voodoo.Sauce.Internal.CrossPromo.Models
{
    [Serializable]
    public class AssetModel
    {
        public int id;
        public string file_path;
        public string file_url;
        public string tracking_link;
        public string tracking_impression;
        public string cp_format;
        public GameToPromote game;
    }
}
