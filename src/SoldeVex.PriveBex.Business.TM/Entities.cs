/*
 * Defines serializable data shapes for figure rules and their results, with no logic beyond field
 * access. V_FigureStructure carries one rule row as flat text plus an int sequence, FigureStruture
 * groups such rows in a list, and FigureResult<T> wraps any payload with a success flag. Each type
 * has both [Serializable], which field-based serializers use, and [DataContract], under which only
 * [DataMember] properties are written, by their member names as spelled. No constructor is
 * defined, so reference fields start null and value fields at their defaults.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
namespace SoldeVex.PriveBex.Business.TM.Entities

{
    /// <summary>
    /// Logical Repo Rule Structure  
    /// </summary>
    [Serializable]
    [DataContract]
    public class V_FigureStructure
    {

        /// <summary>
        /// Dates are kept as strings; nothing here parses or checks their format, so StartDate may
        /// be later than EndDate or not a date at all.
        /// </summary>
        private string start_date;
        private string end_date;
        private string figure;
        private string field_target;
        private string field_reference;
        /// <summary>
        /// The only non-string field; it is 0 until set, and a serialized payload that omits
        /// Sequence leaves it 0.
        /// </summary>
        private int sequence;
        private string extended;
        /// <summary>
        /// These three are free text; this class does not resolve or check what they refer to.
        /// </summary>
        private string dll_Name;
        private string name_space;
        private string method_name;
        /// <summary>
        /// Status is free text; no set of allowed values is enforced here.
        /// </summary>
        private string status;
        private string payroll;
        private string wage_type;
        private string flag;
        private string currency;
        private string absence_quota;
        private string absence_type;
        private string ref_store;
        private string format;
        private string variant;
        private string notes;
        /// <summary>
        /// The create/change pairs are also strings, filled only by whoever sets them; no property
        /// updates them automatically.
        /// </summary>
        private string create_by;
        private string create_date;
        private string change_by;
        private string change_date;
        /// <summary>
        /// Property StartDate
        /// </summary>
        [DataMember]
        public string StartDate
        {
            // Each property only reads or writes its backing field, so a setter accepts null,
            // empty or any text unchanged.
            get { return start_date; }
            set { start_date = value; }
        }

        /// <summary>
        /// Property EndDate
        /// </summary>
        [DataMember]
        public string EndDate
        {
            get { return end_date; }
            set { end_date = value; }
        }

        /// <summary>
        /// Property Figure
        /// </summary>
        [DataMember]
        public string Figure
        {
            get { return figure; }
            set { figure = value; }
        }

        /// <summary>
        /// Property FieldTarget
        /// </summary>
        [DataMember]
        public string FieldTarget
        {
            get { return field_target; }
            set { field_target = value; }
        }

        /// <summary>
        /// Property FieldReference
        /// </summary>
        [DataMember]
        public string FieldReference
        {
            get { return field_reference; }
            set { field_reference = value; }
        }

        /// <summary>
        /// Property Sequence
        /// </summary>
        [DataMember]
        public int Sequence
        {
            get { return sequence; }
            set { sequence = value; }
        }

        /// <summary>
        /// Property Extended
        /// </summary>
        [DataMember]
        public string Extended
        {
            get { return extended; }
            set { extended = value; }
        }

        /// <summary>
        /// Property DLLName
        /// </summary>
        [DataMember]
        public string DLLName
        {
            get { return dll_Name; }
            set { dll_Name = value; }
        }

        /// <summary>
        /// Property NameSpace
        /// </summary>
        [DataMember]
        public string NameSpace
        {
            get { return name_space; }
            set { name_space = value; }
        }

        /// <summary>
        /// Property MethodName
        /// </summary>
        [DataMember]
        public string MethodName
        {
            get { return method_name; }
            set { method_name = value; }
        }
        /// <summary>
        /// Property Status
        /// </summary>
        [DataMember]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Property Payroll
        /// </summary>
        [DataMember]
        public string Payroll
        {
            get { return payroll; }
            set { payroll = value; }
        }

        /// <summary>
        /// Property WageType
        /// </summary>
        [DataMember]
        public string WageType
        {
            get { return wage_type; }
            set { wage_type = value; }
        }
        /// <summary>
        /// Property Flag
        /// </summary>
        [DataMember]
        public string Flag
        {
            get { return flag; }
            set { flag = value; }
        }
        /// <summary>
        /// Property Currency
        /// </summary>
        [DataMember]
        public string Currency
        {
            get { return currency; }
            set { currency = value; }
        }
        /// <summary>
        /// Property AbsenceQuota
        /// </summary>
        [DataMember]
        public string AbsenceQuota
        {
            get { return absence_quota; }
            set { absence_quota = value; }
        }
        /// <summary>
        /// Property AbsenceType
        /// </summary>
        [DataMember]
        public string AbsenceType
        {
            get { return absence_type; }
            set { absence_type = value; }
        }
        /// <summary>
        /// Property RefStore
        /// </summary>
        [DataMember]
        public string RefStore
        {
            get { return ref_store; }
            set { ref_store = value; }
        }
        /// <summary>
        /// Property Format
        /// </summary>
        [DataMember]
        public string Format
        {
            get { return format; }
            set { format = value; }
        }
        /// <summary>
        /// Property Variant
        /// </summary>
        [DataMember]
        public string Variant
        {
            get { return variant; }
            set { variant = value; }
        }
        /// <summary>
        /// Property Notes
        /// </summary>
        [DataMember]
        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }
        /// <summary>
        /// Property CreateBy
        /// </summary>
        [DataMember]
        public string CreateBy
        {
            get { return create_by; }
            set { create_by = value; }
        }
        /// <summary>
        /// Property CreateDate
        /// </summary>
        [DataMember]
        public string CreateDate
        {
            get { return create_date; }
            set { create_date = value; }
        }
        /// <summary>
        /// Property ChangeBy
        /// </summary>
        [DataMember]
        public string ChangeBy
        {
            get { return change_by; }
            set { change_by = value; }
        }
        /// <summary>
        /// Property ChangeDate
        /// </summary>
        [DataMember]
        public string ChangeDate
        {
            get { return change_date; }
            set { change_date = value; }
        }


    } 

    /// <summary>
    /// Container for a list of V_FigureStructure rows; it adds no ordering, so rows are not sorted
    /// by Sequence here.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FigureStruture
    {
        /// <summary>
        /// Null on a new instance since no constructor creates the list; callers must assign it
        /// before adding rows.
        /// </summary>
        private List<V_FigureStructure> columns;
        /// <summary>
        /// No Name is given, so the contract member is written as lower-case "column", matching the
        /// property name.
        /// </summary>
        [DataMember]
        public List<V_FigureStructure> column
        {
            get { return columns; }
            set { columns = value; }
        }
    }

    /// <summary>
    /// Generic envelope pairing a success flag with a payload of type T.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(object))]
    public class FigureResult<T>
    {
        /// <summary>
        /// Defaults to false, so a new result reports failure until success is set to true.
        /// </summary>
        private bool _Success;
        /// <summary>
        /// Holds default(T) until assigned: null for reference types, zero-like for value types.
        /// </summary>
        private T _Data;

        /// <summary>
        /// Like data below, the member is named in lower case, so serialized output uses "success"
        /// and "data".
        /// </summary>
        [DataMember]
        public bool success
        {
            get { return this._Success; }
            set { this._Success = value; }
        }

        [DataMember]
        public T data
        {
            get { return this._Data; }
            set { this._Data = value; }
        }
    }
}
