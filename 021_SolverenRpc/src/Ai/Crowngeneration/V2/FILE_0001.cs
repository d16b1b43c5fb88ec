/*
 * Declares the protobuf enums carried by crown generation messages: job status, completed step,
 * feature toggles, missing-tooth handling, detected preparation type and scene export status. Each
 * member's OriginalName gives its proto name, which protobuf reflection and JSON formatting use in
 * place of the C# name. The numbers are the wire values, so changing one breaks compatibility with
 * peers built from the same schema, while renaming only the C# member does not.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Solveren.Rpc.Ai.Crowngeneration.V2 {

  #region Enums
  /// <summary>
  ///status of crown generation job
  /// </summary>
  public enum CrownGenerationJobStatus {
    /// <summary>
    /// Zero is what proto3 yields for a status field the sender never set, so Unspecified means no
    /// status was reported. A number not listed here still arrives as that integer cast to this
    /// enum, so a switch over it needs a default branch.
    /// </summary>
    [pbr::OriginalName("CROWN_GENERATION_JOB_STATUS_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("CROWN_GENERATION_JOB_STATUS_IDLE")] Idle = 1,
    [pbr::OriginalName("CROWN_GENERATION_JOB_STATUS_RUNNING")] Running = 2,
    [pbr::OriginalName("CROWN_GENERATION_JOB_STATUS_COMPLETED")] Completed = 3,
    [pbr::OriginalName("CROWN_GENERATION_JOB_STATUS_ERROR")] Error = 4,
    [pbr::OriginalName("CROWN_GENERATION_JOB_STATUS_CANCELLED")] Cancelled = 5,
  }

  /// <summary>
  ///what step was completed by the job
  /// </summary>
  public enum CrownGenerationStep {
    /// <summary>
    /// Crown holds zero, so a message that never sets its step reads as Crown; this enum has no
    /// separate unset value.
    /// </summary>
    [pbr::OriginalName("CROWN_GENERATION_STEP_CROWN")] Crown = 0,
    [pbr::OriginalName("CROWN_GENERATION_STEP_MISSING_TOOTH_PREDICTION")] MissingToothPrediction = 1,
    [pbr::OriginalName("CROWN_GENERATION_STEP_FEATURE_LINE")] FeatureLine = 2,
    [pbr::OriginalName("CROWN_GENERATION_STEP_ERROR")] Error = 3,
  }

  /// <summary>
  ///if a feature is enabled/disabled/repredict etc
  /// </summary>
  public enum FeatureStatus {
    /// <summary>
    /// Default at zero is what an unset feature field reads as, apart from an explicit Enabled or
    /// Disabled.
    /// </summary>
    [pbr::OriginalName("FEATURE_STATUS_DEFAULT")] Default = 0,
    [pbr::OriginalName("FEATURE_STATUS_ENABLED")] Enabled = 1,
    [pbr::OriginalName("FEATURE_STATUS_DISABLED")] Disabled = 2,
  }

  /// <summary>
  ///how to process missing teeth
  /// </summary>
  public enum MissingToothType {
    /// <summary>
    /// GenerateCrown holds zero and so is what a request that leaves this field unset reads as.
    /// </summary>
    [pbr::OriginalName("MISSING_TOOTH_TYPE_GENERATE_CROWN")] GenerateCrown = 0,
    [pbr::OriginalName("MISSING_TOOTH_TYPE_EXISTING_CROWN")] ExistingCrown = 1,
    [pbr::OriginalName("MISSING_TOOTH_TYPE_RESIDUAL_DENTITION")] ResidualDentition = 2,
    [pbr::OriginalName("MISSING_TOOTH_TYPE_VIRTUAL_TOOTH_EXTRACTION")] VirtualToothExtraction = 3,
  }

  /// <summary>
  ///preparation type as detected by the AI
  /// </summary>
  public enum PreparationType {
    /// <summary>
    /// Unknown at zero is also what an unset preparation type reads as.
    /// </summary>
    [pbr::OriginalName("PREPARATION_TYPE_UNKNOWN")] Unknown = 0,
    [pbr::OriginalName("PREPARATION_TYPE_CROWN")] Crown = 1,
    [pbr::OriginalName("PREPARATION_TYPE_ABUTMENT_TOP")] AbutmentTop = 2,
    [pbr::OriginalName("PREPARATION_TYPE_INLAY_CAVITY")] InlayCavity = 3,
    [pbr::OriginalName("PREPARATION_TYPE_STOCK_ABUTMENT")] StockAbutment = 4,
    [pbr::OriginalName("PREPARATION_TYPE_STOCK_ABUTMENT_SUPPORT")] StockAbutmentSupport = 5,
    [pbr::OriginalName("PREPARATION_TYPE_STOCK_ABUTMENT_CAP")] StockAbutmentCap = 6,
    [pbr::OriginalName("PREPARATION_TYPE_ABUTMENT_SCREW")] AbutmentScrew = 7,
    [pbr::OriginalName("PREPARATION_TYPE_ABUTMENT_SUPPORT")] AbutmentSupport = 8,
    [pbr::OriginalName("PREPARATION_TYPE_ABUTMENT_SUPPORT_WITHOUT_SCREW_CHANNEL_HOLE")] AbutmentSupportWithoutScrewChannelHole = 9,
    [pbr::OriginalName("PREPARATION_TYPE_ABUTMENT_INTERFACE")] AbutmentInterface = 10,
    [pbr::OriginalName("PREPARATION_TYPE_ABUTMENT_IMPLANT_TRANSITION_COLLIDER")] AbutmentImplantTransitionCollider = 11,
    [pbr::OriginalName("PREPARATION_TYPE_ABUTMENT_IMPLANT_TRANSITION_PRE_MILL_COLLIDER")] AbutmentImplantTransitionPreMillCollider = 12,
  }

  /// <summary>
  /// Unknown holds zero, so an unset export status reads as Unknown.
  /// </summary>
  public enum SceneExportStatus {
    [pbr::OriginalName("SCENE_EXPORT_STATUS_UNKNOWN")] Unknown = 0,
    [pbr::OriginalName("SCENE_EXPORT_STATUS_PENDING")] Pending = 1,
    [pbr::OriginalName("SCENE_EXPORT_STATUS_COMPLETE")] Complete = 2,
    [pbr::OriginalName("SCENE_EXPORT_STATUS_MODIFIED")] Modified = 3,
    [pbr::OriginalName("SCENE_EXPORT_STATUS_PROCESSING")] Processing = 4,
  }

  #endregion

}

#endregion Designer generated code
