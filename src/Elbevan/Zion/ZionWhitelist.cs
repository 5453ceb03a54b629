using System;
using System.Collections.Generic;
using UnityEngine;


namespace Elbevan.Zion
{
    /// <summary>
    /// Only the top layer of the stack decides what is clickable; lower layers take effect again
    /// once the layers above are cleared.
    /// </summary>
    public class ZionWhitelist : ZionSingleton<ZionWhitelist>
    {
        
        public struct WhitelistEntry
        {
            public int                    id;
            public List<GameObject>       objs;
            public bool                   nullClick;
        }

        //Stack of objects that are whitelisted for clicks.
        private List<WhitelistEntry> whitelistStack = new List<WhitelistEntry>();
        
        //List of objects that are always raycastable
        private List<GameObject> whitelistOverride = new List<GameObject>();

        //Unique id counter
        private int nextEntryId = 1;

        public ZionWhitelist() : base()
        {
            //By default, there is always a layer that exists, but contains nothing and permits null clicks
            //The result of this is that nothing is whitelisted and null clicks are valid by default, unless
            //a layer is added and which case it'll override null clicks
            List<GameObject> emptyObjs = new List<GameObject>();
            // This base layer gets id 1 and can still be removed by ClearAllWhitelistLayers, after
            // which GetWhitelist returns null.
            AddWhitelistLayer( emptyObjs, true );
        }

        //Add a layer to the whitelist.  Returns a unique entry that can be used to remove the whitelist layer later.
        public WhitelistLayerId AddWhitelistLayer( List<GameObject> whitelistObjs, bool nullClickWhitelisted )
        {
            // Adding a list identical to the top layer, with the same nullClick flag, returns the
            // top layer's id instead of pushing a duplicate, so two callers may share one id and
            // one clear removes it for both.
            if( whitelistStack.Count > 0 )
            {
                bool match = true;

                // Order matters: the same objects in a different order count as a new layer.
                if( whitelistStack[ whitelistStack.Count - 1 ].objs.Count == whitelistObjs.Count ) 
                {
                    //size match

                    //Check each object to make sure it is the same as this layer
                    for( int i = 0; i < whitelistObjs.Count; ++i )
                    {
                        if( whitelistStack[ whitelistStack.Count - 1 ].objs[ i ] != whitelistObjs[ i ] ) 
                        {
                            //item mismatch
                            match = false;
                            break;
                        }
                    }
                }
                else
                { 
                    //size mismatch
                    match = false;
                } 

                //the previous layer was a match, return that layer
                if( match && whitelistStack[ whitelistStack.Count - 1 ].nullClick == nullClickWhitelisted )
                {
                    return new WhitelistLayerId( whitelistStack[ whitelistStack.Count - 1 ].id );
                }
                
            }
                
            //Create a new layer
            WhitelistEntry entry = new WhitelistEntry();

            entry.id = nextEntryId++;
            // The caller's list is stored by reference; later changes to it change this layer.
            entry.objs =  whitelistObjs;
            entry.nullClick = nullClickWhitelisted;
            
            whitelistStack.Add( entry );

            return new WhitelistLayerId( entry.id );
        }
        
        public void ClearWhitelistLayer( WhitelistLayerId layerId )
        {
            // Removes the first matching id wherever it sits, not only the top; an unknown id does
            // nothing.
            for( int i = 0; i < whitelistStack.Count; ++i )
            {
                if( whitelistStack[ i ].id == layerId.id )
                {
                    whitelistStack.RemoveAt( i );
                    break;
                }
            }
        }
        
        public void ClearAllWhitelistLayers()
        {
            whitelistStack.Clear();
        }

        public bool IsWhitelistEnabled()
        {
            return whitelistStack.Count > 0;
        }

        public List<GameObject> GetWhitelist()
        {
            if( whitelistStack.Count > 0 )
            {
                return whitelistStack[ whitelistStack.Count - 1 ].objs;
            }

            return null;
        }

        public bool NullClickIsWhitelisted()
        {
            if( whitelistStack.Count > 0 )
            {
                return whitelistStack[ whitelistStack.Count - 1 ].nullClick;
            }
            
            // With no layers, null clicks are allowed, matching the default base layer.
            return true;
        }

        public void AddWhitelistOverride( GameObject go )
        {
            whitelistOverride.Add( go );
        }

        public List<GameObject> GetWhitelistOverride()
        {
            return whitelistOverride;
        }
    }

    public struct WhitelistLayerId
    {
        public int id;

        public WhitelistLayerId( int id ) { this.id = id; }
    }
}
