using System;
using System.Windows.Forms;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Security.Permissions;

namespace ralneVex
{
    public static class Constants
    {

        // Biometric modality list used by the Biometric Stream Api methods.
        public const String modality ="TwoIris";

        // The biometric packet request type
        public const int GetSample = 0;

        // The biometric packet request type
        public const int GetFrame = 1;

        // The biometric packet response type
        public const int Request = 0;

        // The biometric packet response type
        public const int Response = 1;

        // The biometric packet response code
        public const int Success = 1;

        // The biometric packet response code
        public const int Failure = 2;

        // For Device Management API Interaction
        public const string appName = "RenbeVex CMITech Iris Management Tool";
        /// <summary>
        /// Sent in APP and Connect during connection with the device manager.
        /// </summary>
        public const string appVersion = "1.0.0.0";
        public const string apiVersion = "1.0.0.0";
        public const string vendor = "RenbeVex";
        public const string deviceMake = "CMITech";
        public const string deviceModel = "BMT-20";
    }
    /// <summary>
    /// Byte-backed, with None at zero so a default value means no category.
    /// </summary>
    public enum EventCategory : byte
    {
        None,
        Detection,
        UserFeedback
    }
    /// <summary>
    /// None is zero; BothIris stands apart from the single-eye values.
    /// </summary>
    public enum BiometricPosition : byte
    {
        None,
        LeftIris,
        RightIris,
        BothIris
    }
}
