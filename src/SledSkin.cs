/*
 * A sled skin item tied to a sled ID; a skin is winnable unless its ID is the sled's default skin,
 * for example Lynx2000Sled2017Skin for Lynx2000Sled.
 */
using Rebar.Config;
using Rebar.Util;
using System;
using System.Collections.Generic;

public class SledSkin : HidableInventoryItem
{
    public const string DefaultSledSkinFormat = "{0}2017Skin";

    public string GameResources;
    public string SledID;

    public SledSkin(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        GameResources = dict.Get("gameResources", (string)null);
        SledID = dict.Get("sledID", (string)null);
    }

    public bool Winnable
    {
        get { return ID != String.Format(DefaultSledSkinFormat, SledID); }
    }
}
