/*
 * Lists case status values as upper-case string constants. It also offers a check that compares a
 * received status value against one of them without regard to case.
 */
using System;

namespace DSCoreConnector.Common.Model;

public class DSCoreCaseStatus
{
    public const string Requested = "REQUESTED";
    public const string Accepted = "ACCEPTED";
    public const string Declined = "DECLINED";
    public const string InDesign = "IN_DESIGN";
    public const string DesignOnHold = "DESIGN_ON_HOLD";
    public const string Completed = "COMPLETED";
    public const string Canceled = "CANCELED";
    public const string Active = "ACTIVE";
    public const string InManufacturing = "IN_MANUFACTURING";
    public const string DesignChangeRequested = "DESIGN_CHANGE_REQUESTED";
    public const string DesignInReview = "DESIGN_IN_REVIEW";
    public const string DesignApproved = "DESIGN_APPROVED";
    public const string UserInputRequired = "USER_INPUT_REQUIRED";
    public const string ManufacturingOnHold = "MANUFACTURING_ON_HOLD";
    public const string Manufactured = "MANUFACTURED";
    public const string Shipped = "SHIPPED";
    public const string Delivered = "DELIVERED";
    public const string Draft = "DRAFT";

    /// <summary>
    /// Null or empty input returns false. Any other input is compared ordinally, ignoring case, so
    /// IsStatus("in_design", InDesign) returns true and IsStatus(null, Draft) returns false.
    /// </summary>
    public static bool IsStatus(string? statusValue, string expectedStatus)
    {
        return !string.IsNullOrEmpty(statusValue) && statusValue.Equals(expectedStatus, StringComparison.OrdinalIgnoreCase);
    }
}
