/*
 * Per-rune marker whose count is 1 when its assigned Rune exists and is new, and 0 otherwise. It
 * never reads the metagame.
 */
using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public class RuneMarker : CollectableMarker
    {
        public IRune Rune;

        public override int Count
        {
            get
            {
                if (Rune != null 
                    && Rune.IsNew)
                    return 1;

                return 0;
            }
        }
    }
}
