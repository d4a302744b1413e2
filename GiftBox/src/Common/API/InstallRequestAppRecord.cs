/*
 * Data contract snapshot of an AppItem's id, display name, status, icon path and recommend-tile
 * path. The constructor copies these values once, so later changes to the source item do not show
 * up here.
 */
using System.Runtime.Serialization;

namespace GiftBox.Common.API
{
    [DataContract]
    public class InstallRequestAppRecord
    {
        [DataMember]
        public string DisplsyName { get; set; }

        [DataMember]
        public string AppID { get; set; }

        [DataMember]
        public AppStatus Status { get; set; }

        [DataMember]
        public string IconPath { get; set; }

        [DataMember]
        public string RecommendTilePath { get; set; }

        /// <summary>
        /// Both source and source.CurrentMuiData are dereferenced, so neither may be null.
        /// </summary>
        public InstallRequestAppRecord(AppItem source)
        {
            AppID = source.AppID;
            DisplsyName = source.DisplayName;
            Status = source.Status;
            IconPath = source.CurrentMuiData.Icon;
            RecommendTilePath = source.CurrentMuiData.RecommendTile;
        }
    }
}
