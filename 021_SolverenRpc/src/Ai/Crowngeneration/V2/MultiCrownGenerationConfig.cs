/*
 * Defines a Protocol Buffers message that carries fifteen scalar settings (one string, ten floats,
 * one int32 and three bools) and converts them to and from the binary wire format. Reading goes
 * through Parser or MergeFrom(CodedInputStream), which hand off to InternalMergeFrom; writing goes
 * through WriteTo to InternalWriteTo. CalculateSize predicts the byte count of the same output.
 * Writing, sizing, hashing and message merging all skip a field whose value is its default (empty
 * string, 0 or false), so a default value and an absent field look the same on the wire. Fields
 * with tags the class does not recognise are kept in _unknownFields and written back after the
 * known ones.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace Solveren.Rpc.Ai.Crowngeneration.V2 {

  #region Messages
  /// <summary>
  /// The debugger shows the JSON text from ToString, without surrounding quotes.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class MultiCrownGenerationConfig : pb::IMessage<MultiCrownGenerationConfig>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The factory builds an empty instance for each parse, so parsed messages never share state.
    /// </summary>
    private static readonly pb::MessageParser<MultiCrownGenerationConfig> _parser = new pb::MessageParser<MultiCrownGenerationConfig>(() => new MultiCrownGenerationConfig());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<MultiCrownGenerationConfig> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // The descriptor is taken by position, index 15 in the reflection class's message list, so
      // it stays right only while this message keeps that position in its schema.
      get { return global::Solveren.Rpc.Ai.Crowngeneration.V2.CrowngenerationV2Reflection.Descriptor.MessageTypes[15]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Stays null until an unrecognised field is read or merged in; the hash, write and size
    /// methods check for null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MultiCrownGenerationConfig() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MultiCrownGenerationConfig(MultiCrownGenerationConfig other) : this() {
      style_ = other.style_;
      offsetAmount_ = other.offsetAmount_;
      requestedSurfaceDetails_ = other.requestedSurfaceDetails_;
      maxDepth_ = other.maxDepth_;
      leftDepth_ = other.leftDepth_;
      rightDepth_ = other.rightDepth_;
      doAdaptMaxDepth_ = other.doAdaptMaxDepth_;
      doArealInterproximalContacts_ = other.doArealInterproximalContacts_;
      prepMatStrengthChew_ = other.prepMatStrengthChew_;
      prepMatStrengthSides_ = other.prepMatStrengthSides_;
      distanceToAntagonist_ = other.distanceToAntagonist_;
      distanceToNeighbor_ = other.distanceToNeighbor_;
      version_ = other.version_;
      doHighResStyle_ = other.doHighResStyle_;
      enforceInterproximalContacts_ = other.enforceInterproximalContacts_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MultiCrownGenerationConfig Clone() {
      return new MultiCrownGenerationConfig(this);
    }

    /// <summary>Field number for the "style" field.</summary>
    public const int StyleFieldNumber = 1;
    /// <summary>
    /// Defaults to an empty string rather than null; the setter throws ArgumentNullException on
    /// null, so Length checks elsewhere never see null.
    /// </summary>
    private string style_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Style {
      get { return style_; }
      set {
        style_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "offset_amount" field.</summary>
    public const int OffsetAmountFieldNumber = 2;
    private float offsetAmount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float OffsetAmount {
      get { return offsetAmount_; }
      set {
        offsetAmount_ = value;
      }
    }

    /// <summary>Field number for the "requested_surface_details" field.</summary>
    public const int RequestedSurfaceDetailsFieldNumber = 3;
    private float requestedSurfaceDetails_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float RequestedSurfaceDetails {
      get { return requestedSurfaceDetails_; }
      set {
        requestedSurfaceDetails_ = value;
      }
    }

    /// <summary>Field number for the "max_depth" field.</summary>
    public const int MaxDepthFieldNumber = 4;
    private float maxDepth_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float MaxDepth {
      get { return maxDepth_; }
      set {
        maxDepth_ = value;
      }
    }

    /// <summary>Field number for the "left_depth" field.</summary>
    public const int LeftDepthFieldNumber = 5;
    private float leftDepth_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float LeftDepth {
      get { return leftDepth_; }
      set {
        leftDepth_ = value;
      }
    }

    /// <summary>Field number for the "right_depth" field.</summary>
    public const int RightDepthFieldNumber = 6;
    private float rightDepth_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float RightDepth {
      get { return rightDepth_; }
      set {
        rightDepth_ = value;
      }
    }

    /// <summary>Field number for the "do_adapt_max_depth" field.</summary>
    public const int DoAdaptMaxDepthFieldNumber = 7;
    /// <summary>
    /// Bool fields go on the wire as one-byte varints, 0 or 1.
    /// </summary>
    private bool doAdaptMaxDepth_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool DoAdaptMaxDepth {
      get { return doAdaptMaxDepth_; }
      set {
        doAdaptMaxDepth_ = value;
      }
    }

    /// <summary>Field number for the "do_areal_interproximal_contacts" field.</summary>
    public const int DoArealInterproximalContactsFieldNumber = 8;
    /// <summary>
    /// Despite the name, this is a float, so like the other float fields it is sent as a fixed
    /// 4-byte value under wire type 5.
    /// </summary>
    private float doArealInterproximalContacts_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float DoArealInterproximalContacts {
      get { return doArealInterproximalContacts_; }
      set {
        doArealInterproximalContacts_ = value;
      }
    }

    /// <summary>Field number for the "prep_mat_strength_chew" field.</summary>
    public const int PrepMatStrengthChewFieldNumber = 9;
    private float prepMatStrengthChew_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float PrepMatStrengthChew {
      get { return prepMatStrengthChew_; }
      set {
        prepMatStrengthChew_ = value;
      }
    }

    /// <summary>Field number for the "prep_mat_strength_sides" field.</summary>
    public const int PrepMatStrengthSidesFieldNumber = 10;
    private float prepMatStrengthSides_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float PrepMatStrengthSides {
      get { return prepMatStrengthSides_; }
      set {
        prepMatStrengthSides_ = value;
      }
    }

    /// <summary>Field number for the "distance_to_antagonist" field.</summary>
    public const int DistanceToAntagonistFieldNumber = 11;
    private float distanceToAntagonist_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float DistanceToAntagonist {
      get { return distanceToAntagonist_; }
      set {
        distanceToAntagonist_ = value;
      }
    }

    /// <summary>Field number for the "distance_to_neighbor" field.</summary>
    public const int DistanceToNeighborFieldNumber = 12;
    private float distanceToNeighbor_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float DistanceToNeighbor {
      get { return distanceToNeighbor_; }
      set {
        distanceToNeighbor_ = value;
      }
    }

    /// <summary>Field number for the "version" field.</summary>
    public const int VersionFieldNumber = 13;
    /// <summary>
    /// Written as a varint; a negative value takes 10 bytes, because int32 values are sign-extended
    /// to 64 bits before encoding.
    /// </summary>
    private int version_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int Version {
      get { return version_; }
      set {
        version_ = value;
      }
    }

    /// <summary>Field number for the "do_high_res_style" field.</summary>
    public const int DoHighResStyleFieldNumber = 14;
    private bool doHighResStyle_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool DoHighResStyle {
      get { return doHighResStyle_; }
      set {
        doHighResStyle_ = value;
      }
    }

    /// <summary>Field number for the "enforce_interproximal_contacts" field.</summary>
    public const int EnforceInterproximalContactsFieldNumber = 15;
    private bool enforceInterproximalContacts_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool EnforceInterproximalContacts {
      get { return enforceInterproximalContacts_; }
      set {
        enforceInterproximalContacts_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as MultiCrownGenerationConfig);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(MultiCrownGenerationConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Style != other.Style) return false;
      // Floats are compared by bit pattern, not with ==, so NaN equals a NaN with the same bits,
      // while 0.0F and -0.0F count as different.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(OffsetAmount, other.OffsetAmount)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(RequestedSurfaceDetails, other.RequestedSurfaceDetails)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(MaxDepth, other.MaxDepth)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(LeftDepth, other.LeftDepth)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(RightDepth, other.RightDepth)) return false;
      if (DoAdaptMaxDepth != other.DoAdaptMaxDepth) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(DoArealInterproximalContacts, other.DoArealInterproximalContacts)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PrepMatStrengthChew, other.PrepMatStrengthChew)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PrepMatStrengthSides, other.PrepMatStrengthSides)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(DistanceToAntagonist, other.DistanceToAntagonist)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(DistanceToNeighbor, other.DistanceToNeighbor)) return false;
      if (Version != other.Version) return false;
      if (DoHighResStyle != other.DoHighResStyle) return false;
      if (EnforceInterproximalContacts != other.EnforceInterproximalContacts) return false;
      // Unknown fields take part as well, so two messages with identical known values but
      // different unknown data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-default field. -0.0F == 0F is true, so a
      // negative zero is skipped here even though Equals tells it apart; equal messages still
      // always get equal hashes.
      int hash = 1;
      if (Style.Length != 0) hash ^= Style.GetHashCode();
      if (OffsetAmount != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(OffsetAmount);
      if (RequestedSurfaceDetails != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(RequestedSurfaceDetails);
      if (MaxDepth != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(MaxDepth);
      if (LeftDepth != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(LeftDepth);
      if (RightDepth != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(RightDepth);
      if (DoAdaptMaxDepth != false) hash ^= DoAdaptMaxDepth.GetHashCode();
      if (DoArealInterproximalContacts != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(DoArealInterproximalContacts);
      if (PrepMatStrengthChew != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PrepMatStrengthChew);
      if (PrepMatStrengthSides != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PrepMatStrengthSides);
      if (DistanceToAntagonist != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(DistanceToAntagonist);
      if (DistanceToNeighbor != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(DistanceToNeighbor);
      if (Version != 0) hash ^= Version.GetHashCode();
      if (DoHighResStyle != false) hash ^= DoHighResStyle.GetHashCode();
      if (EnforceInterproximalContacts != false) hash ^= EnforceInterproximalContacts.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Yields the JSON diagnostic text, which does not parse back into a message.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes the write to InternalWriteTo through the IBufferMessage interface.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each raw tag is (field number << 3) | wire type, for example Style 1<<3|2 = 10,
      // OffsetAmount 2<<3|5 = 21, DoAdaptMaxDepth 7<<3|0 = 56 and Version 13<<3|0 = 104. Fields
      // are written in ascending field-number order.
      if (Style.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Style);
      }
      // A value of -0.0F passes as equal to 0F, so it is not written and reads back as +0.0F.
      if (OffsetAmount != 0F) {
        output.WriteRawTag(21);
        output.WriteFloat(OffsetAmount);
      }
      if (RequestedSurfaceDetails != 0F) {
        output.WriteRawTag(29);
        output.WriteFloat(RequestedSurfaceDetails);
      }
      if (MaxDepth != 0F) {
        output.WriteRawTag(37);
        output.WriteFloat(MaxDepth);
      }
      if (LeftDepth != 0F) {
        output.WriteRawTag(45);
        output.WriteFloat(LeftDepth);
      }
      if (RightDepth != 0F) {
        output.WriteRawTag(53);
        output.WriteFloat(RightDepth);
      }
      if (DoAdaptMaxDepth != false) {
        output.WriteRawTag(56);
        output.WriteBool(DoAdaptMaxDepth);
      }
      if (DoArealInterproximalContacts != 0F) {
        output.WriteRawTag(69);
        output.WriteFloat(DoArealInterproximalContacts);
      }
      if (PrepMatStrengthChew != 0F) {
        output.WriteRawTag(77);
        output.WriteFloat(PrepMatStrengthChew);
      }
      if (PrepMatStrengthSides != 0F) {
        output.WriteRawTag(85);
        output.WriteFloat(PrepMatStrengthSides);
      }
      if (DistanceToAntagonist != 0F) {
        output.WriteRawTag(93);
        output.WriteFloat(DistanceToAntagonist);
      }
      if (DistanceToNeighbor != 0F) {
        output.WriteRawTag(101);
        output.WriteFloat(DistanceToNeighbor);
      }
      if (Version != 0) {
        output.WriteRawTag(104);
        output.WriteInt32(Version);
      }
      if (DoHighResStyle != false) {
        output.WriteRawTag(112);
        output.WriteBool(DoHighResStyle);
      }
      if (EnforceInterproximalContacts != false) {
        output.WriteRawTag(120);
        output.WriteBool(EnforceInterproximalContacts);
      }
      // Unknown fields go after all known fields, so they survive a parse and write round trip.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must follow the same conditions as InternalWriteTo; if one method changes and the other
      // does not, the declared length no longer matches the bytes. Every tag here takes one byte
      // because all field numbers are 15 or below, which keeps each tag under 128.
      int size = 0;
      if (Style.Length != 0) {
        // The string costs a length varint plus its UTF-8 bytes. For example, "abc" takes 1 tag
        // byte + 1 length byte + 3 bytes = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Style);
      }
      if (OffsetAmount != 0F) {
        // 1 tag byte plus a fixed 4-byte float, whatever the value.
        size += 1 + 4;
      }
      if (RequestedSurfaceDetails != 0F) {
        size += 1 + 4;
      }
      if (MaxDepth != 0F) {
        size += 1 + 4;
      }
      if (LeftDepth != 0F) {
        size += 1 + 4;
      }
      if (RightDepth != 0F) {
        size += 1 + 4;
      }
      if (DoAdaptMaxDepth != false) {
        size += 1 + 1;
      }
      if (DoArealInterproximalContacts != 0F) {
        size += 1 + 4;
      }
      if (PrepMatStrengthChew != 0F) {
        size += 1 + 4;
      }
      if (PrepMatStrengthSides != 0F) {
        size += 1 + 4;
      }
      if (DistanceToAntagonist != 0F) {
        size += 1 + 4;
      }
      if (DistanceToNeighbor != 0F) {
        size += 1 + 4;
      }
      if (Version != 0) {
        // Varint size depends on the value: 5 gives 1 + 1 = 2, 300 gives 1 + 2 = 3, and -1 gives 1
        // + 10 = 11.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Version);
      }
      if (DoHighResStyle != false) {
        size += 1 + 1;
      }
      if (EnforceInterproximalContacts != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(MultiCrownGenerationConfig other) {
      if (other == null) {
        return;
      }
      if (other.Style.Length != 0) {
        Style = other.Style;
      }
      if (other.OffsetAmount != 0F) {
        OffsetAmount = other.OffsetAmount;
      }
      if (other.RequestedSurfaceDetails != 0F) {
        RequestedSurfaceDetails = other.RequestedSurfaceDetails;
      }
      if (other.MaxDepth != 0F) {
        MaxDepth = other.MaxDepth;
      }
      if (other.LeftDepth != 0F) {
        LeftDepth = other.LeftDepth;
      }
      if (other.RightDepth != 0F) {
        RightDepth = other.RightDepth;
      }
      if (other.DoAdaptMaxDepth != false) {
        DoAdaptMaxDepth = other.DoAdaptMaxDepth;
      }
      if (other.DoArealInterproximalContacts != 0F) {
        DoArealInterproximalContacts = other.DoArealInterproximalContacts;
      }
      if (other.PrepMatStrengthChew != 0F) {
        PrepMatStrengthChew = other.PrepMatStrengthChew;
      }
      if (other.PrepMatStrengthSides != 0F) {
        PrepMatStrengthSides = other.PrepMatStrengthSides;
      }
      if (other.DistanceToAntagonist != 0F) {
        DistanceToAntagonist = other.DistanceToAntagonist;
      }
      if (other.DistanceToNeighbor != 0F) {
        DistanceToNeighbor = other.DistanceToNeighbor;
      }
      if (other.Version != 0) {
        Version = other.Version;
      }
      if (other.DoHighResStyle != false) {
        DoHighResStyle = other.DoHighResStyle;
      }
      if (other.EnforceInterproximalContacts != false) {
        EnforceInterproximalContacts = other.EnforceInterproximalContacts;
      }
      // Unknown fields from both messages are combined, not replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // Values read from the stream overwrite or add to the current ones; nothing is reset first,
      // so parsing into a used instance mixes old and new data.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of the tag are the wire type; type 4 ends a group, and returning hands
      // control back to whatever is parsing that group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Cases match the whole tag, so a known field number sent with an unexpected wire type, such
      // as MaxDepth as a varint (tag 32), falls to default and is stored as unknown. If a field
      // appears more than once, the last value wins.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Decodes a length-prefixed UTF-8 string; the setter's null check cannot fail because
            // ReadString returns a string.
            Style = input.ReadString();
            break;
          }
          case 21: {
            OffsetAmount = input.ReadFloat();
            break;
          }
          case 29: {
            RequestedSurfaceDetails = input.ReadFloat();
            break;
          }
          case 37: {
            MaxDepth = input.ReadFloat();
            break;
          }
          case 45: {
            LeftDepth = input.ReadFloat();
            break;
          }
          case 53: {
            RightDepth = input.ReadFloat();
            break;
          }
          case 56: {
            DoAdaptMaxDepth = input.ReadBool();
            break;
          }
          case 69: {
            DoArealInterproximalContacts = input.ReadFloat();
            break;
          }
          case 77: {
            PrepMatStrengthChew = input.ReadFloat();
            break;
          }
          case 85: {
            PrepMatStrengthSides = input.ReadFloat();
            break;
          }
          case 93: {
            DistanceToAntagonist = input.ReadFloat();
            break;
          }
          case 101: {
            DistanceToNeighbor = input.ReadFloat();
            break;
          }
          case 104: {
            Version = input.ReadInt32();
            break;
          }
          case 112: {
            DoHighResStyle = input.ReadBool();
            break;
          }
          case 120: {
            EnforceInterproximalContacts = input.ReadBool();
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
