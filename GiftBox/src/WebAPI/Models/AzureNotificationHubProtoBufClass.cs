using System;
//===============================for protobuf====================================
using ProtoBuf;

//===============================for protobuf====================================

namespace GiftBox.WebAPI.Models
{
    /// <summary>
    /// Real Time Notification Model
    /// </summary>
    public class RealTimeNotificationModel
    {
        /// <summary>
        /// Content Type
        /// </summary>
        public int ContentType { get; set; }
        /// <summary>
        /// Region
        /// </summary>
        public string Region { get; set; }
        /// <summary>
        /// Language
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Serial Number
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Windows User Account
        /// </summary>
        public string WindowsUserAccount { get; set; }
    }

    #region Azure Notification Hub Data Type

    /// <summary>
    /// Azure Notification Hub Consult Value(用於反序列化)
    /// </summary>
    public class GBPNotificationURI
    {
        /// <summary>
        /// Cus ID
        /// </summary>
        public string BRIVERIA_CUS_ID { get; set; }
        /// <summary>
        /// Serial Number
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Model Name
        /// </summary>
        public string ModelName { get; set; }
        /// <summary>
        /// Product Type
        /// </summary>
        public int ProductType { get; set; }
        /// <summary>
        /// Region
        /// </summary>
        public string Region { get; set; }
        /// <summary>
        /// Language
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// URI
        /// </summary>
        public string URI { get; set; }
        /// <summary>
        /// Windows User Account
        /// </summary>
        public string WindowsUserAccount { get; set; }
        /// <summary>
        /// Notification Is Enable
        /// </summary>
        public bool Enable { get; set; }

    }

    /// <summary>
    /// Azure Notification Hub Push Notification State Log Name(用於反序列化)
    /// </summary>
    public class PushState
    {
        /// <summary>
        /// Azure Notification Hub Push Notification Fail State Log Name
        /// </summary>
        public static string Fail = "Fail";
        /// <summary>
        /// Azure Notification Hub Push Notification Fail State Log Name
        /// </summary>
        public static string notFindUri = "NotFindUri";
        /// <summary>
        /// Azure Notification Hub Push Notification Fail State Log Name
        /// </summary>
        public static string notifyDisable = "NotifyDisable";
        /// <summary>
        /// Azure Notification Hub Push Notification Fail State Log Name
        /// </summary>
        public static string notFindDevice = "NotFindDevice";
        /// <summary>
        /// Azure Notification Hub Push Notification Fail State Log Name
        /// </summary>
        public static string registerTimeExpired = "RegisterTimeExpired";
        /// <summary>
        /// Azure Notification Hub Push Notification Success State Log Name
        /// </summary>
        public static string pushNotificationSuccess = "PushNotificationSuccess";
        /// <summary>
        /// Azure Notification Hub Push Notification Fail State Log Name
        /// </summary>
        public static string pushNotificationFail = "PushNotificationFail";

    }

    #endregion
}
