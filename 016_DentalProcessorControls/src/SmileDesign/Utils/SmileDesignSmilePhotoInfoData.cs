/*
 * Bundles the text, caption, icon, message type, exception, online-portal fields and request
 * reason of one message into a single object. The constructor fills every property, and the public
 * setters leave each one open to change afterwards.
 */
using DentalServices;
using System;
using DentalProcessorControls.SmileDesign;
using System.Windows;
using System.Windows.Interop;
using DentalProcessorControls.SmileDesign.Models;
using Welnodor.WebPortalClient;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows.Forms;

namespace DentalProcessorControls.SmileDesign.Utils
{
    public class SmileDesignSmilePhotoInfoData
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public System.Windows.MessageBoxImage MessageBoxImage { get; set; }
        public MessageType MessageType { get; set; }
        public bool IsOnlinePortal { get; set; }
        public string RelationToOnlinePortals { get; set; }
        public string OperationId { get; set; }
        public DentalServices.ServiceRequestReason ServiceRequestReason { get; set; }
        public System.Exception Exception { get; set; }

        /// <summary>
        /// The last two parameters default to empty strings, so callers that omit them get ""
        /// rather than null in RelationToOnlinePortals and OperationId. No argument is checked, so
        /// a null exception or title is stored as given.
        /// </summary>
        public SmileDesignSmilePhotoInfoData(string message, string title, System.Windows.MessageBoxImage messageBoxImage, MessageType messageType,System.Exception exception,bool isOnlinePortal,DentalServices.ServiceRequestReason serviceRequestReason, string relationToOnlinePortals = "", string operationId = "" )
        {
            Title = title;
            Message = message;
            MessageBoxImage = messageBoxImage;
            this.MessageType = messageType;
            IsOnlinePortal = isOnlinePortal;
            RelationToOnlinePortals = relationToOnlinePortals;
            OperationId = operationId;
            ServiceRequestReason = serviceRequestReason;
            Exception = exception;
        }
    }
}
