/*
 * Moves time-management results into payroll in two stages, driven by figure rows read from
 * PHRPYTMTOPY for a variant. Get_Execute_MD_To_Payroll reads master-data employees valid at the
 * end of the period and builds one staging row per employee in PHRPYTR0800. Each field is either
 * copied or produced by a method called through reflection, and SaveToMDToPayroll writes the row
 * after removing the employee's overlapping rows. Get_View_MD_to_Payroll pages those staged rows
 * for display, and DeleteRecordMdToPayroll removes them. SaveToPayroll turns flagged staged rows
 * into wage-type entries in PHRPA0005 and absence quotas in PHRPA0017, then UpdateMDToPayroll
 * writes the payroll date back onto the staged rows. Every query is built as SQL text in which an
 * empty filter value switches its condition off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Business.TM.Entities;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Core.MailUtility;
using System.Configuration;
using System.Collections;
using System.Reflection;
using SoldeVex.PriveBex.Data.Element;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Core;
using System.Data;

namespace SoldeVex.PriveBex.Business.TM
{
    /// <summary>
    /// The only state is the set of static progress fields. Every method creates its own database
    /// objects and reads the connection settings from the data-access configuration section on each
    /// call.
    /// </summary>
    public class TMToPY
    {
        /// <summary>
        /// These fields are static, so one value is shared by every instance.
        /// Get_Execute_MD_To_Payroll sets TotalRunning to the number of employee rows it will stage
        /// and CounterRunning to the 1-based position of the employee being processed. Another
        /// caller can read progress as CounterRunning out of TotalRunning.
        /// </summary>
        public static int TotalRunning = 0;
        public static bool IsRunning = false;
        public static int CounterRunning = 0;

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example
        /// it's becomes it''s. A null stays null, and string.Format renders a null argument as an
        /// empty string. A null filter therefore ends up as '' in the query and switches its
        /// condition off, just like an empty one.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Escapes each value and returns all of them as object[] in the same order, so
        /// string.Format uses them as its argument array. Placeholder {n} takes the n-th value
        /// passed here, which means the argument order must follow the placeholder numbers, not
        /// their position in the text.
        /// </summary>
        private static object[] SqlArgs(params string[] values)
        {
            return values.Select(v => (object)SqlText(v)).ToArray();
        }

        /// <summary>
        /// Loads the assembly by name, creates an instance of the class by its full name and calls
        /// the named method with the parameters dictionary as its only argument. A static method is
        /// called without a target, but the instance must still be creatable, because a null
        /// instance or type skips the call. A blank name or a failed lookup returns null and leaves
        /// message untouched. Any exception returns null and puts its text in message.
        /// </summary>
        public object InvokeFigureMethod(string dll_name, string class_name, string method_name, int parameter_num, Dictionary<string, object> parameters, ref string message)
        {
            object result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(dll_name))
                {
                    Assembly execAssembly = Assembly.Load(dll_name);
                    if (execAssembly != null)
                    {
                        if ((!string.IsNullOrWhiteSpace(class_name)) && !string.IsNullOrWhiteSpace(method_name))
                        {
                            object instance = execAssembly.CreateInstance(class_name);
                            Type classType = execAssembly.GetType(class_name);
                            if (instance != null && classType != null)
                            {
                                // GetMethod with only a name looks up public methods and throws
                                // when several overloads share the name; the catch turns that into
                                // message.
                                MethodInfo methodInfo = classType.GetMethod(method_name);

                                if (methodInfo != null)
                                {
                                    if (methodInfo.IsStatic == true)
                                    {
                                        // Reflection wraps an exception thrown inside the invoked
                                        // method, so message then holds the wrapper's text rather
                                        // than the inner exception's.
                                        result = methodInfo.Invoke(null, new object[] { parameters });
                                    }
                                    else
                                    {
                                        result = methodInfo.Invoke(instance, new object[] { parameters });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Calls the configured method through ReflectionUtil, passing the dictionary as its single
        /// argument. It returns the result's ToString text, or an empty string when the call
        /// returns null. Only the incoming value of message is tested, because InvokeMethod never
        /// receives it. Callers must therefore pass an empty message; otherwise the method throws,
        /// copies the same text back into message and returns an empty string.
        /// </summary>
        public string GetValuesDynamic(string dll_name, string class_name, string method_name, int parameter_num, Dictionary<string, object> parameters, ref string message)
        {
            string result = string.Empty;

            object[] parameterValues = new object[] { parameters };
            try
            {
                object ObjReturn = null;
                ObjReturn = ReflectionUtil.Instance.InvokeMethod(dll_name, class_name, method_name, 1    , ref parameterValues);
                if (string.IsNullOrWhiteSpace(message))
                {
                    if (ObjReturn != null)
                    {
                        // A method that returns the number 8 yields "8". The staging loop compares
                        // such strings with "0" to set the Payroll and TM flags.
                        result = ObjReturn.ToString();
                    }
                    else
                    {
                        ObjReturn = "";
                    }

                }
                else
                    throw new Exception(message);
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns one dictionary per master-data employee row valid on EndDate, holding its
        /// organisational and payroll attributes, for Get_Execute_MD_To_Payroll to stage. Any
        /// failure returns an empty list, and the error text stays in a local variable.
        /// </summary>
        public List<Dictionary<string, object>> GetEmployeeBaseNoLimit(string StartDate, string EndDate, string CompanyID, string EmployeeArea, string EmployeeOffice, string EmployeeType, string EmployeeSubType, string EmployeeStatus, string EmployeeIDFrom, string EmployeeIDTo, string PayrollDate, string PayrollGroup, string PayrollType, string PayrollArea, string PayrollClass, string PayrollGrade, string WorkscheduleType)
        {

            string message = string.Empty;
            StringBuilder sb = new StringBuilder();
            IDatabase _db = DatabaseFactory.Create();
            IEnumerable<Dictionary<string, object>> _temData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> _Data = new List<Dictionary<string, object>>();

            try
            {
                // The settings are read on every call. A missing section leaves _config null, so
                // the first use of it throws into the catch.
                DataConfigSection _config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                // With no From value, every ID from 00000000 to 99999999 qualifies. With only
                // From, the range shrinks to that one ID, for example From 00001234 and To empty
                // gives 00001234 to 00001234. To is ignored whenever From is empty.
                string EmployeeIDFromNew = "00000000";
                string EmployeeIDToNew = "99999999";
                if (EmployeeIDFrom != "")
                {
                    EmployeeIDFromNew = EmployeeIDFrom;
                    if (EmployeeIDTo != "")
                    {
                        EmployeeIDToNew = EmployeeIDTo;
                    }
                    else
                    {
                        EmployeeIDToNew = EmployeeIDFrom;
                    }
                }
                // Placeholders {0} and {1} put the run's StartDate and EndDate into each row as
                // literal columns. Every other date placeholder is EndDate, so the md2, md3 and
                // md25 records used are those valid on the period's last day. The WHERE clause
                // tests md2 columns, and EmployeeStatus has no empty-value bypass. An employee
                // without an md2 record on EndDate, or with another status, is therefore dropped.
                // md3 and md25 become required only when one of their filters is non-empty.
                string _query = string.Format(@"SELECT DISTINCT md1.EmployeeID ,md1.FullName ,md2.StartDate ,md2.EndDate ,md2.MovementType ,md2.MovementReason ,md2.CompanyID ,md2.CostCenter ,md2.EmployeeArea ,md2.EmployeeOffice ,md2.EmployeeStatus ,md2.EmployeeType ,md2.EmployeeSubType ,md2.PayrollGroup ,md2.Organization ,md2.Position ,md2.Job ,md3.PayrollType ,md3.PayrollArea ,md3.PayrollClass ,md3.PayrollGrade ,md25.WorkScheduleType AS WorkScheduleType ,'{0}', '{1}'" +
" FROM dbo.PHRPA0001 AS md1 LEFT JOIN dbo.PHRPA0002 AS md2  ON md2.EmployeeID = md1.EmployeeID  AND md2.StartDate <=  '{2}' AND md2.EndDate >= '{3}' LEFT JOIN dbo.PHRPA0003 AS md3 ON md3.EmployeeID = md1.EmployeeID  AND md3.StartDate <= '{4}' AND md3.EndDate >= '{5}' LEFT JOIN dbo.PHRPA0025 AS md25 ON md25.EmployeeID = md1.EmployeeID  AND ('{6}' BETWEEN md25.StartDate AND md25.EndDate) WHERE md2.StartDate <= '{7}' AND md2.EndDate >= '{8}' AND md2.EmployeeStatus = '{9}' AND (md2.CompanyID = '{10}' OR '{11}' = '') AND (md2.EmployeeArea = '{12}' OR '{13}' = '') AND (md2.EmployeeOffice = '{14}' OR '{15}' = '') AND (md2.EmployeeType  = '{16}' OR '{17}' = '') AND (md2.EmployeeSubType =  '{18}' OR '{19}' = '') AND (md2.PayrollGroup  = '{20}' OR '{21}' = '') AND (md3.PayrollType  = '{22}' OR '{23}' = '') AND (md3.PayrollArea  = '{24}' OR '{25}' = '') AND (md3.PayrollClass  = '{26}' OR '{27}' = '') AND (md3.PayrollGrade  = '{28}' OR '{29}' = '') AND (md25.WorkScheduleType = '{30}' OR '{31}' = '') AND (md2.EmployeeID >= '{32}' AND md2.EmployeeID <= '{33}') ORDER BY md1.EmployeeID ASC, EndDate DESC ", SqlArgs(StartDate, EndDate, EndDate, EndDate, EndDate, EndDate, EndDate, EndDate, EndDate, EmployeeStatus, CompanyID, CompanyID, EmployeeArea, EmployeeArea, EmployeeOffice, EmployeeOffice, EmployeeType, EmployeeType, EmployeeSubType, EmployeeSubType, PayrollGroup, PayrollGroup, PayrollType, PayrollType,
             PayrollArea, PayrollArea, PayrollClass, PayrollClass, PayrollGrade, PayrollGrade, WorkscheduleType, WorkscheduleType, EmployeeIDFromNew, EmployeeIDToNew)
                          );

                DbParameter[] dbParamIn = new DbParameter[0];
                DbParameter[] dbParamOut = new DbParameter[0];
                DbAccess _dbAccess = new DbAccess(_config.DatabaseType, _config.Server, _config.Database, _config.User, _config.Password);
                sb.Append(_query);
                // Each row comes back as a dictionary looked up by column name, which is how the
                // staging loop matches figure FieldTarget names and reads EmployeeID.
                _temData = _dbAccess.ExecuteToDictionary(dbParamIn, ref dbParamOut, sb.ToString(), ref message);
                _Data.AddRange(_temData);
                return _Data;
            }
            catch (Exception e)
            {
                message = e.Message;
                return new List<Dictionary<string, object>>();
            }
        }

        /// <summary>
        /// Loads staged PHRPYTR0800 rows that overlap the period as a DataTable, together with
        /// FullName from the PHRPA0001 record valid on EndDate. Filters follow the same
        /// empty-means-any rule, and Variant also matches rows stored with Variant '*'. On failure
        /// it returns the empty table created at the start, unless the query had already returned
        /// one.
        /// </summary>
        public DataTable GetEmployeeDataTableNoLimit(string StartDate, string EndDate, string CompanyID, string EmployeeArea, string EmployeeOffice, string EmployeeType, string EmployeeSubType, string EmployeeStatus, string EmployeeIDFrom, string EmployeeIDTo, string PayrollDate, string PayrollGroup, string PayrollType, string PayrollArea, string PayrollClass, string PayrollGrade, string WorkscheduleType, string Variant)
        {

            DataTable result = new DataTable();
            string message = string.Empty;
            StringBuilder sb = new StringBuilder();
            IDatabase _db = DatabaseFactory.Create();
            DataConfigSection _config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            try
            {
                #region Employee From
                string EmployeeIDFromNew = "00000000";
                string EmployeeIDToNew = "99999999";
                if (EmployeeIDFrom != "")
                {
                    EmployeeIDFromNew = EmployeeIDFrom;
                    if (EmployeeIDTo != "")
                    {
                        EmployeeIDToNew = EmployeeIDTo;
                    }
                    else
                    {
                        EmployeeIDToNew = EmployeeIDFrom;
                    }
                }
                #endregion
                // A staged row qualifies when it starts on or before EndDate ({1}) and ends on or
                // after StartDate ({0}), so a row lying only partly inside the period is still
                // returned.
                string _query = string.Format(@"SELECT tr800.* ,md1.FullName FROM dbo.PHRPYTR0800 AS tr800 INNER JOIN dbo.PHRPA0001 AS md1 ON tr800.EmployeeID = md1.EmployeeID AND md1.StartDate <= '{1}' AND md1.EndDate >= '{1}' WHERE tr800.StartDate <= '{1}' AND tr800.EndDate >= '{0}' AND tr800.EmployeeStatus = '{2}' AND (tr800.CompanyID = '{3}' OR '{4}' = '') AND (tr800.EmployeeArea = '{5}' OR '{6}' = '') AND (tr800.EmployeeOffice = '{7}' OR '{8}' = '') AND (tr800.EmployeeType  = '{9}' OR '{10}' = '') AND (tr800.EmployeeSubType =  '{11}' OR '{12}' = '') AND (tr800.PayrollGroup  = '{13}' OR '{14}' = '') AND (tr800.PayrollType  = '{15}' OR '{16}' = '') AND (tr800.PayrollArea  = '{17}' OR '{18}' = '') AND (tr800.PayrollClass  = '{19}' OR '{20}' = '') AND (tr800.PayrollGrade  = '{21}' OR '{22}' = '') AND (tr800.WorkScheduleType = '{23}' OR '{24}' = '') AND ('{25}' = tr800.Variant OR '{26}' = '' OR '*' = variant) AND (tr800.EmployeeID >= '{27}' AND tr800.EmployeeID <= '{28}') ",
                              SqlArgs(StartDate, EndDate, EmployeeStatus, CompanyID, CompanyID, EmployeeArea, EmployeeArea, EmployeeOffice, EmployeeOffice, EmployeeType, EmployeeType, EmployeeSubType, EmployeeSubType, PayrollGroup, PayrollGroup, PayrollType, PayrollType,
                 PayrollArea, PayrollArea, PayrollClass, PayrollClass, PayrollGrade, PayrollGrade, WorkscheduleType, WorkscheduleType, Variant, Variant, EmployeeIDFromNew, EmployeeIDToNew)
                              );
                DbParameter[] dbParamIn = new DbParameter[0];
                DbParameter[] dbParamOut = new DbParameter[0];
                DbAccess _dbAccess = new DbAccess(_config.DatabaseType, _config.Server, _config.Database, _config.User, _config.Password);
                sb.Append(_query);
                // A non-empty message from the query is turned into an exception, so the catch
                // handles both kinds of failure the same way.
                result = _dbAccess.ExecuteToDataTable(dbParamIn, ref dbParamOut, sb.ToString(), ref message);
                if (!string.IsNullOrWhiteSpace(message))
                    throw new Exception(message);
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Reads the active figure rows (Status '1') for a variant, ordered by Sequence, and wraps
        /// them as V_FigureStructure items in result.data.column. The filter accepts an equal
        /// Variant, any row when the given variant is empty, and rows stored with Variant '*'.
        /// result.data is set even on failure, so code that iterates column sees an empty or partly
        /// filled list.
        /// </summary>
        public FigureResult<FigureStruture> GetFigureStructure(string Variant)
        {
            #region query
            FigureResult<FigureStruture> result = new FigureResult<FigureStruture>();
            FigureStruture figureStruture = new FigureStruture();
            figureStruture.column = new List<V_FigureStructure>();
            IEnumerable<Dictionary<string, object>> _temData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> _Data = new List<Dictionary<string, object>>();
            #endregion
            IDatabase _db = DatabaseFactory.Create();
            try
            {
                StringBuilder sb_query = new StringBuilder();
                DataConfigSection _config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                string message = string.Empty;
                // WITH(NOLOCK) reads the figure table without waiting for locks, so rows still
                // being changed by another transaction can be returned.
                string _query = string.Format(@"SELECT * FROM PHRPYTMTOPY WITH(NOLOCK) WHERE ('{0}' = Variant OR '{1}' = '' OR '*' = Variant) AND Status = '1' ORDER BY Sequence ASC", SqlArgs(Variant, Variant));
                DbParameter[] dbParamIn = new DbParameter[0];
                DbParameter[] dbParamOut = new DbParameter[0];
                DbAccess _dbAccess = new DbAccess(_config.DatabaseType, _config.Server, _config.Database, _config.User, _config.Password);
                sb_query.Append(_query);
                _temData = _dbAccess.ExecuteToDictionary(dbParamIn, ref dbParamOut, sb_query.ToString(), ref message);
                if (!string.IsNullOrWhiteSpace(message))
                    throw new Exception(message);
                _Data.AddRange(_temData);
                // The projection is lazy and only runs inside the foreach below. A missing column,
                // or a Sequence that is not an integer, throws there and leaves only the items
                // converted before it. For example "3" converts to 3, while "3a" fails
                // Convert.ToInt32.
                IEnumerable<V_FigureStructure> result_data = _Data.Select(x => new V_FigureStructure()
                {
                    StartDate = x["StartDate"].ToString(),
                    EndDate = x["EndDate"].ToString(),
                    Figure = x["Figure"].ToString(),
                    FieldTarget = x["FieldTarget"].ToString(),
                    FieldReference = x["FieldReference"].ToString(),
                    Sequence = Convert.ToInt32(x["Sequence"].ToString()),
                    Extended = x["Extended"].ToString(),
                    DLLName = x["DLLName"].ToString(),
                    NameSpace = x["NameSpace"].ToString(),
                    MethodName = x["MethodName"].ToString(),
                    Status = x["Status"].ToString(),
                    Payroll = x["Payroll"].ToString(),
                    WageType = x["WageType"].ToString(),
                    Flag = x["Flag"].ToString(),
                    Currency = x["Currency"].ToString(),
                    AbsenceQuota = x["AbsenceQuota"].ToString(),
                    AbsenceType = x["AbsenceType"].ToString(),
                    RefStore = x["RefStore"].ToString(),
                    Format = x["Format"].ToString(),
                    Variant = x["Variant"].ToString(),
                    Notes = x["Notes"].ToString(),
                    CreateBy = x["CreateBy"].ToString(),
                    CreateDate = x["CreateDate"].ToString(),
                    ChangeBy = x["ChangeBy"].ToString(),
                    ChangeDate = x["ChangeDate"].ToString()
                });
                foreach (V_FigureStructure item in result_data)
                {
                    figureStruture.column.Add(item);
                }
                // success becomes true only after the query and every row conversion have
                // finished.
                result.success = true;
            }
            catch (Exception)
            {
                result.success = false;
            }
            result.data = figureStruture;
            return result;
        }

        /// <summary>
        /// Stages one PHRPYTR0800 row per employee row returned by GetEmployeeBaseNoLimit. Each
        /// figure, in Sequence order, either copies the employee field named by its FieldTarget or
        /// calls the figure's configured method and stores the returned text. The method is called
        /// only when the employee row has no field of that name. Returns "1" on success, or an
        /// empty string with the error in message. message should be empty on entry, because a
        /// non-empty value fails the first dynamic figure and the final check.
        /// </summary>
        public string Get_Execute_MD_To_Payroll(string StartDate, string EndDate, string CompanyID, string EmployeeArea
                                         , string EmployeeOffice, string EmployeeType, string EmployeeSubtype, string EmployeeStatus
                                         , string EmployeeIDFrom, string EmployeeIDTo, string PayrollDate, string PayrollGroup, string PayrollType
                                         , string PayrollArea, string PayrollClass, string PayrollGrade, string WorkscheduleType, String Variant, string Token, ref string message)
        {
            FigureResult<FigureStruture> _figure = new FigureResult<FigureStruture>();

            string _returnValue = string.Empty;
            string _valueReturn = string.Empty;
            string PayrollValue = string.Empty;
            int counter = 0;
            int totalEmployee = 0;
            IDatabase _db = DatabaseFactory.Create();
            try
            {
                #region UserLogin
                UserData _userLogin = UserData.GetByToken(Token);
                // One timestamp is taken before the loop, so every row written in this run carries
                // the same CreateDate and ChangeDate.
                string currentDate = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                #endregion
                string _TableNamePayrollHeader = "PHRPYTR0800";
                // The loop reads _figure.data.column directly. If the load failed, that list is
                // empty or partial, and each staged row then holds only the fixed fields added
                // after the figure loop.
                _figure = GetFigureStructure(Variant);

                #region loop
                List<Dictionary<string, object>> resultEmployee = GetEmployeeBaseNoLimit(StartDate, EndDate, CompanyID, EmployeeArea
                                         , EmployeeOffice, EmployeeType, EmployeeSubtype, EmployeeStatus
                                         , EmployeeIDFrom, EmployeeIDTo, PayrollDate, PayrollGroup, PayrollType
                                         , PayrollArea, PayrollClass, PayrollGrade, WorkscheduleType);
                if (resultEmployee != null)
                {
                    #region reporting DataRow
                    totalEmployee = resultEmployee.Count();
                    // Published through the static fields so that progress can be read while the
                    // loop runs.
                    TotalRunning = totalEmployee;
                    #endregion

                    #region Save
                    List<TableStructure> _tableStructurePayrollHeader = _db.GetTableStructure(_TableNamePayrollHeader).ToList();
                    List<TableKey> _tableKeyPayrollHeader = _db.GetTableKey(_TableNamePayrollHeader).ToList();
                    List<TableIndentity> _tableIndentityPayrollHeader = _db.GetTableIndentity(_TableNamePayrollHeader).ToList();
                    #endregion
                    foreach (Dictionary<string, object> itemResultEmployee in resultEmployee)
                    {
                        counter++;
                        CounterRunning = counter;
                        PayrollValue = string.Empty;

                        #region Get Data Header PHRPYTR080
                        Dictionary<string, object> _dataPayrollHeader = new Dictionary<string, object>();
                        // Each FieldTarget can be added to the row only once. Two figures with the
                        // same target make Dictionary.Add throw and end the whole run. So does a
                        // target named Variant, CreateBy, ChangeBy, CreateDate, ChangeDate,
                        // Payroll or PayrollDate, because those fields are added after this loop.
                        for (int j = 0; j < _figure.data.column.Count(); j++)
                        {
                            #region Assign Variable
                            string _Figure = _figure.data.column[j].Figure.ToString();
                            string _FieldTarget = _figure.data.column[j].FieldTarget.ToString();
                            string _Payroll = _figure.data.column[j].Payroll.ToString();
                            string _Extended = _figure.data.column[j].Extended.ToString();
                            string _DLLName = _figure.data.column[j].DLLName.ToString();
                            string _NameSpace = _figure.data.column[j].NameSpace.ToString();
                            string _MethodName = _figure.data.column[j].MethodName.ToString();
                            string _WageType = _figure.data.column[j].WageType.ToString();
                            string _AbsenceQuota = _figure.data.column[j].AbsenceQuota.ToString();
                            // A figure with a wage type writes it into the employee dictionary
                            // under WageType, replacing any earlier value, so the method called
                            // for this figure can see which wage type it computes. Calling Remove
                            // before Add avoids a duplicate-key exception.
                            if (_WageType != "")
                            {
                                itemResultEmployee.Remove("WageType");
                                itemResultEmployee.Add("WageType", _WageType.ToString());
                            }
                            #endregion

                            // Fields the employee row already has are copied as text. Only the
                            // period dates and an empty work schedule are changed on the way.
                            if (itemResultEmployee.ContainsKey(_FieldTarget))
                            {
                                // StartDate and EndDate always take the run's period, not the
                                // master-data record's own dates.
                                if (_FieldTarget == "StartDate")
                                {
                                    _dataPayrollHeader.Add(_FieldTarget, StartDate.ToString());
                                }
                                else if (_FieldTarget == "EndDate")
                                {
                                    _dataPayrollHeader.Add(_FieldTarget, EndDate.ToString());
                                }
                                else if (_FieldTarget == "WorkScheduleType")
                                {
                                    // A blank work schedule type is stored as "-".
                                    if (string.IsNullOrWhiteSpace(itemResultEmployee[_FieldTarget].ToString()))
                                    {
                                        _dataPayrollHeader.Add(_FieldTarget, "-");
                                    }
                                    else
                                    {
                                        _dataPayrollHeader.Add(_FieldTarget, itemResultEmployee[_FieldTarget].ToString());
                                    }

                                }
                                else
                                {

                                    _dataPayrollHeader.Add(_FieldTarget, itemResultEmployee[_FieldTarget].ToString());
                                }
                            }
                            else
                            {
                                #region Get Value
                                // A figure that neither matches an employee field nor names an
                                // assembly, class and method adds nothing to the row.
                                if (!string.IsNullOrWhiteSpace(_DLLName) && !string.IsNullOrWhiteSpace(_NameSpace) && !string.IsNullOrWhiteSpace(_MethodName))
                                {
                                    // The whole employee dictionary, including the WageType key
                                    // set above for this figure, is the single argument of the
                                    // configured method.
                                    _returnValue = GetValuesDynamic(_DLLName, _NameSpace, _MethodName, 0, itemResultEmployee, ref message);
                                    //remove oldkey
                                    itemResultEmployee.Remove("WageType");
                                    // WageType is removed again before this check, so the next
                                    // figure never sees this figure's wage type. A non-empty
                                    // message ends the whole run through the throw below.
                                    if (string.IsNullOrWhiteSpace(message))
                                    {
                                        itemResultEmployee.Remove("WageType");
                                        _dataPayrollHeader.Add(_FieldTarget, _returnValue);
                                        // For a payroll figure, any result other than the exact
                                        // text "0" marks the employee for payroll, so "0.00"
                                        // counts as non-zero. The ContainsKey test only matters if
                                        // a figure targets a field named Payroll; the flag itself
                                        // is written after the loop.
                                        if (_Payroll == "1")
                                        {
                                            if (!_dataPayrollHeader.ContainsKey("Payroll"))
                                            {
                                                if (_returnValue != "0")
                                                {
                                                    PayrollValue = "Y";
                                                }
                                            }
                                        }

                                        // Only the first absence-quota figure decides TM: "1" for
                                        // a non-zero result and "0" for "0". Later quota figures
                                        // find the key already present and leave it alone.
                                        if (_AbsenceQuota == "1")
                                        {
                                            if (!_dataPayrollHeader.ContainsKey("TM"))
                                            {
                                                if (_returnValue != "0")
                                                {
                                                    _dataPayrollHeader.Add("TM", "1");
                                                }
                                                else
                                                {
                                                    _dataPayrollHeader.Add("TM", "0");
                                                }
                                            }
                                        }

                                    }
                                    else
                                        throw new Exception(message);
                                }
                                #endregion Value
                            }
                        }
                        // Fixed fields are added after the figures, which is why no figure may
                        // target these names.
                        _dataPayrollHeader.Add("Variant", Variant);
                        _dataPayrollHeader.Add("CreateBy", _userLogin.UserName.ToString());
                        _dataPayrollHeader.Add("ChangeBy", _userLogin.UserName.ToString());
                        _dataPayrollHeader.Add("CreateDate", currentDate);
                        _dataPayrollHeader.Add("ChangeDate", currentDate);
                        // Payroll is "1" if at least one payroll figure returned something other
                        // than "0", and "0" otherwise. SaveToPayroll later picks rows by this flag
                        // and by TM.
                        if (PayrollValue == "Y")
                        {
                            _dataPayrollHeader.Add("Payroll", "1");
                        }
                        else
                        {
                            _dataPayrollHeader.Add("Payroll", "0");
                        }
                        _dataPayrollHeader.Add("PayrollDate", PayrollDate);
                        // TM is "" when no absence-quota figure ran, so SaveToPayroll's test for
                        // "1" treats such a row like "0".
                        if (!_dataPayrollHeader.ContainsKey("TM")) _dataPayrollHeader.Add("TM", "");
                        #endregion
                        List<Dictionary<string, object>> _dataActionPayrollHeader = new List<Dictionary<string, object>>();
                        _dataActionPayrollHeader.Add(_dataPayrollHeader);
                        // Rows are saved one employee row at a time, because SaveToMDToPayroll
                        // uses the first entry's employee, dates and variant to find the rows it
                        // replaces.
                        SaveToMDToPayroll(_dataActionPayrollHeader);
                    }
                }
                #endregion
                // On success this returns "1". A message still set at this point is rethrown, so
                // the catch returns the empty string.
                if (string.IsNullOrWhiteSpace(message))
                {
                    _valueReturn = "1";
                    return _valueReturn;
                }
                throw new Exception(message);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Returns staged PHRPYTR0800 rows that overlap the period, for employees whose PHRPA0001
        /// record is valid on EndDate. Filters use the empty-means-any rule, and Variant also
        /// matches '*'. Only the staged columns are returned, and any failure gives an empty list.
        /// </summary>
        public List<Dictionary<string, object>> LoadEmployee(string StartDate, string EndDate, string CompanyID, string EmployeeArea
                                         , string EmployeeOffice, string EmployeeType, string EmployeeSubType, string EmployeeStatus
                                         , string EmployeeIDFrom, string EmployeeIDTo, string PayrollDate, string PayrollGroup, string PayrollType
                                         , string PayrollArea, string PayrollClass, string PayrollGrade, string WorkscheduleType, string Variant, ref long totalRecords)
        {
            string message = string.Empty;
            StringBuilder sb = new StringBuilder();
            IDatabase _db = DatabaseFactory.Create();
            IEnumerable<Dictionary<string, object>> _temData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> _Data = new List<Dictionary<string, object>>();

            try
            {
                DataConfigSection _config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                #region Employee From
                string EmployeeIDFromNew = "00000000";
                string EmployeeIDToNew = "99999999";
                if (EmployeeIDFrom != "")
                {
                    EmployeeIDFromNew = EmployeeIDFrom;
                    if (EmployeeIDTo != "")
                    {
                        EmployeeIDToNew = EmployeeIDTo;
                    }
                    else
                    {
                        EmployeeIDToNew = EmployeeIDFrom;
                    }
                }
                #endregion
                // Placeholders are numbered out of text order, so each {n} takes the n-th SqlArgs
                // value. For example {0}, {1} and {3} are EndDate, {2} is StartDate, {14} is
                // EmployeeStatus and {15} is EmployeeArea. Inserting or moving an argument shifts
                // every later index.
                string _query = string.Format(@"SELECT tr800.* FROM dbo.PHRPYTR0800 AS tr800 INNER JOIN dbo.PHRPA0001 AS md1 ON tr800.EmployeeID = md1.EmployeeID AND md1.StartDate <= '{0}' AND md1.EndDate >= '{1}' WHERE tr800.StartDate <= '{2}' AND tr800.EndDate >= '{3}' AND tr800.EmployeeStatus = '{14}' AND (tr800.CompanyID = '{4}' OR '{5}' = '') AND (tr800.EmployeeArea = '{15}' OR '{16}' = '') AND (tr800.EmployeeOffice = '{17}' OR '{18}' = '') AND (tr800.EmployeeType  = '{19}' OR '{20}' = '') AND (tr800.EmployeeSubType =  '{21}' OR '{22}' = '') AND (tr800.PayrollGroup  = '{6}' OR '{7}' = '') AND (tr800.PayrollType  = '{23}' OR '{24}' = '') AND (tr800.PayrollArea  = '{25}' OR '{26}' = '') AND (tr800.PayrollClass  = '{27}' OR '{28}' = '') AND (tr800.PayrollGrade  = '{29}' OR '{30}' = '') AND (tr800.WorkScheduleType = '{8}' OR '{9}' = '') AND ('{10}' = tr800.Variant OR '{11}' = '' OR '*' = variant) AND (tr800.EmployeeID >= '{12}' AND tr800.EmployeeID <= '{13}') ",
                              SqlArgs(EndDate, EndDate, StartDate, EndDate, CompanyID, CompanyID, PayrollGroup, PayrollGroup, WorkscheduleType, WorkscheduleType, Variant, Variant, EmployeeIDFromNew, EmployeeIDToNew, EmployeeStatus, EmployeeArea, EmployeeArea, EmployeeOffice, EmployeeOffice,
                 EmployeeType, EmployeeType, EmployeeSubType, EmployeeSubType, PayrollType, PayrollType, PayrollArea, PayrollArea, PayrollClass, PayrollClass, PayrollGrade, PayrollGrade)
                              );
                DbParameter[] dbParamIn = new DbParameter[0];
                DbParameter[] dbParamOut = new DbParameter[0];
                DbAccess _dbAccess = new DbAccess(_config.DatabaseType, _config.Server, _config.Database, _config.User, _config.Password);
                sb.Append(_query);
                _temData = _dbAccess.ExecuteToDictionary(dbParamIn, ref dbParamOut, sb.ToString(), ref message);
                _Data.AddRange(_temData);
                return _Data;
            }
            catch (Exception e)
            {
                message = e.Message;
                return new List<Dictionary<string, object>>();
            }
        }
        /// <summary>
        /// Pages the rows from LoadEmployee for display. totalRecords receives the count before
        /// paging, and each returned item is one row dictionary.
        /// </summary>
        public ArrayList Get_View_MD_to_Payroll(string start, string limit,
                                                            string StartDate, string EndDate, 
                                                         string CompanyID, string EmplopyeeArea,
                                                         string EmployeeOffice, string EmployeeType, string EmployeeSubType, string EmployeeStatus,
                                                         string EmployeeIDFrom, string EmployeeIDTo, string PayrollDate, string PayrollGroup, string PayrollType,
                                                         string PayrollArea, string PayrollClass, string PayrollGrade, string WorkscheduleType, string Variant, ref string message, ref long totalRecords)
        {
            ArrayList result = new ArrayList();
            try
            {
                // start and limit must be empty or integer text. Anything else throws
                // FormatException, and the method returns an empty list with message set.
                int startData = !string.IsNullOrWhiteSpace(start) ? Convert.ToInt32(start) : 0;
                int limitData = !string.IsNullOrWhiteSpace(limit) ? Convert.ToInt32(limit) : 0;
                List<Dictionary<string, object>> resultEmployee = LoadEmployee( StartDate,  EndDate, CompanyID, EmplopyeeArea, 
                                                            EmployeeOffice, EmployeeType, EmployeeSubType, EmployeeStatus, 
                                                            EmployeeIDFrom, EmployeeIDTo, PayrollDate, PayrollGroup, PayrollType, 
                                                            PayrollArea, PayrollClass, PayrollGrade, WorkscheduleType, Variant, ref totalRecords);

                if (resultEmployee != null)
                {
                    IEnumerable<Dictionary<string, object>> resultEmployeeDistinct = resultEmployee.ToList().Distinct();
                    totalRecords = resultEmployeeDistinct.Count();
                    // A limit of 0, or an empty limit, returns every row. Otherwise start rows are
                    // skipped and at most limit rows are taken, so start 20 with limit 10 returns
                    // the 21st to 30th rows.
                    if (limitData > 0) resultEmployeeDistinct = resultEmployeeDistinct.Skip(startData).Take(limitData);


                    foreach (Dictionary<string, object> item in resultEmployeeDistinct)
                    {
                        result.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                return new ArrayList();
            }
            return result;
        }
        
        /// <summary>
        /// Posts staged rows to payroll, using only rows whose Payroll or TM is "1". Every figure
        /// is applied to each of those rows. Payroll figures write a wage-type entry to PHRPA0005,
        /// and absence-quota figures add to or create a quota in PHRPA0017. If no save reported a
        /// message, UpdateMDToPayroll then writes PayrollDate onto the staged rows. Errors are
        /// reported through _res, and the return value stays the empty string.
        /// </summary>
        public string SaveToPayroll(string StartDate, string EndDate, string CompanyID, string EmployeeArea
                                         , string EmployeeOffice, string EmployeeType, string EmployeeSubType, string EmployeeStatus
                                         , string EmployeeIDFrom, string EmployeeIDTo, string PayrollDate, string PayrollGroup, string PayrollType
                                         , string PayrollArea, string PayrollClass, string PayrollGrade, string WorkscheduleType, string Variant, string token, ref long totalRecords, ref SolreraResult _res)
        {
            FigureResult<FigureStruture> _figure = new FigureResult<FigureStruture>();
            
            string _returnValue = string.Empty;
            string _valueReturn = string.Empty;
            string message = string.Empty;
            ActionSave _action = default(ActionSave);
            SolreraMessage _messagePayroll = new SolreraMessage();
            
            IDatabase _db = DatabaseFactory.Create();
            #region save to payroll
            {
                try
                {
                    // An empty PayrollDate is replaced by the current date from
                    // DatetimeToDateStrDB8. The same value fills both dates of each PHRPA0005
                    // entry and is the value UpdateMDToPayroll writes back.
                    if (PayrollDate != "")
                    {
                    }
                    else
                    {
                        PayrollDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
                    }                                        
                    InsertData _insertData = new InsertData();
                    UserData _userLogin = UserData.GetByToken(token);
                    string currentDate = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                    #region descDatabase
                    // isTransact and isCloseConnection are passed unchanged to every SaveTableData
                    // call below.
                    string _TableNamePayrollHeader = "PHRPA0005";
                    bool isTransact = true;
                    bool isCloseConnection = false;
                    #endregion
                    _figure = GetFigureStructure(Variant);
                    List<Dictionary<string, object>> resultEmployee = LoadEmployee(StartDate, EndDate, CompanyID, EmployeeArea
                                             , EmployeeOffice, EmployeeType, EmployeeSubType, EmployeeStatus
                                             , EmployeeIDFrom, EmployeeIDTo, PayrollDate, PayrollGroup, PayrollType
                                             , PayrollArea, PayrollClass, PayrollGrade, WorkscheduleType, Variant, ref totalRecords);
                    // When there are no staged rows, _res.data is set to "0" and nothing is
                    // written or stamped.
                    if (resultEmployee != null && resultEmployee.Count() > 0)
                    {
                        #region insert reference
                        string _emailConfig = resultEmployee.FirstOrDefault()["AdditionalField10"].ToString();
                        // RateCurrency is read once from AdditionalField11 of the first staged
                        // row, before the Payroll/TM filter. It is then used for every Amount
                        // entry of every employee.
                        string _rateCurrency = resultEmployee.FirstOrDefault()["AdditionalField11"].ToString();
                        #endregion
                        // Each staged row must have Payroll and TM columns; both are compared as
                        // text with "1".
                        resultEmployee = resultEmployee.Where(x => x["Payroll"].ToString() == "1" || x["TM"].ToString() == "1").ToList();
                        if (resultEmployee.Count() > 0)
                        {
                            #region loop
                            foreach (Dictionary<string, object> itemResultEmployee in resultEmployee)
                            {
                                // Every figure is applied to every kept row. A row must therefore
                                // have a column for the FieldTarget of each absence-quota figure
                                // and of each payroll figure flagged Num or Amount; a missing one
                                // throws and ends the run in the catch.
                                for (int j = 0; j < _figure.data.column.Count(); j++)
                                {
                                    #region Assign Variable
                                    string _Figure = _figure.data.column[j].Figure.ToString();
                                    string _FieldTarget = _figure.data.column[j].FieldTarget.ToString();
                                    string _Payroll = _figure.data.column[j].Payroll.ToString();
                                    string _WageType = _figure.data.column[j].WageType.ToString();
                                    string _Flag = _figure.data.column[j].Flag.ToString();
                                    string _Currency = _figure.data.column[j].Currency.ToString();
                                    string _AbsenceQuota = _figure.data.column[j].AbsenceQuota.ToString();
                                    string _AbsenceType = _figure.data.column[j].AbsenceType.ToString();
                                    #endregion
                                    #region table PHRPA0005
                                    // Number starts at "1" and Amount at "0". Flag Num takes the
                                    // staged value as Number, Flag Amount takes it as Amount, and
                                    // any other flag keeps 1 and 0. The two branches below decide
                                    // what gets written.
                                    if (_Payroll == "1")
                                    {
                                        string StrNumber = "1";
                                        string StrAmount = "0";
                                        //if valuation type = number use Number else use Amount
                                        if (_Flag == "Num")
                                        {
                                            StrNumber = itemResultEmployee[_FieldTarget].ToString();
                                            StrAmount = "0";
                                        }

                                        if (_Flag == "Amount")
                                        {
                                            StrNumber = "1";
                                            StrAmount = itemResultEmployee[_FieldTarget].ToString();
                                        }

                                        #region save to PHRPA0005
                                        // This branch runs when Amount is not "0" and Number is
                                        // "1". For example, an Amount figure with value 150000
                                        // writes Number 1 as an integer, Amount 150000 and
                                        // RateCurrency. A Num figure never reaches it, because its
                                        // Amount stays "0".
                                        if (StrAmount.ToString() != "0" && StrNumber.ToString() == "1")
                                        {
                                            List<Dictionary<string, object>> resultWageType = new List<Dictionary<string, object>>();
                                            List<WhereClause> _whereClauseWageType = new List<WhereClause>();
                                            _whereClauseWageType.Add(new WhereClause()
                                            {
                                                FieldName = "WageTypeDefinition",
                                                Operator = WhereClauseOperator.Equal,
                                                TargetValue = _WageType.ToString()
                                            });
                                            // The wage type needs a row in PHRPYCU0300, since Flag
                                            // and Overwrite come from its first match. Without
                                            // one, FirstOrDefault returns null, the indexing
                                            // throws and the run ends in the catch.
                                            IEnumerable<Dictionary<string, object>> resultWageTypeTemp = _db.GetData("PHRPYCU0300", _whereClauseWageType);
                                            resultWageType.AddRange(resultWageTypeTemp);
                                            Dictionary<string, object> _dataPayroll = new Dictionary<string, object>();
                                            _dataPayroll.Add("StartDate", PayrollDate.ToString());
                                            _dataPayroll.Add("EndDate", PayrollDate.ToString());
                                            _dataPayroll.Add("EmployeeID", itemResultEmployee["EmployeeID"].ToString());
                                            _dataPayroll.Add("WageType", _WageType.ToString());
                                            _dataPayroll.Add("Number", Convert.ToInt32(StrNumber.ToString()));
                                            _dataPayroll.Add("Amount", StrAmount.ToString());
                                            _dataPayroll.Add("Currency", _Currency.ToString());
                                            _dataPayroll.Add("RateCurrency", _rateCurrency.ToString());
                                            // The stored Flag is the wage type's Valuation, not
                                            // the figure's Num/Amount flag.
                                            _dataPayroll.Add("Flag", resultWageType.FirstOrDefault()["Valuation"].ToString());
                                            _dataPayroll.Add("Overwrite", resultWageType.FirstOrDefault()["Overwrite"].ToString());
                                            _dataPayroll.Add("Notes", "Generate from TM To Payroll");
                                            _dataPayroll.Add("CreateBy", _userLogin.UserName.ToString());
                                            _dataPayroll.Add("ChangeBy", _userLogin.UserName.ToString());
                                            _dataPayroll.Add("CreateDate", currentDate);
                                            _dataPayroll.Add("ChangeDate", currentDate);


                                            List<Dictionary<string, object>> ListdataPayroll = new List<Dictionary<string, object>>();
                                            ListdataPayroll.Add(_dataPayroll);
                                            _insertData.SaveTableData(_TableNamePayrollHeader, ListdataPayroll, _action, isTransact, isCloseConnection, token, ref _messagePayroll);
                                        }
                                        else if (StrAmount.ToString() == "0" && StrNumber.ToString() != "0")
                                        {
                                            // This branch runs when Amount is "0" and Number is
                                            // not "0". A Num figure with value 3 writes Number 3
                                            // as a decimal and Amount 0, without RateCurrency. An
                                            // Amount figure with value "0", or a figure with any
                                            // other flag, also lands here with Number 1. A Num
                                            // figure with value "0" matches neither branch and
                                            // writes nothing.
                                            List<Dictionary<string, object>> resultWageType = new List<Dictionary<string, object>>();
                                            List<WhereClause> _whereClauseWageType = new List<WhereClause>();
                                            _whereClauseWageType.Add(new WhereClause()
                                            {
                                                FieldName = "WageTypeDefinition",
                                                Operator = WhereClauseOperator.Equal,
                                                TargetValue = _WageType.ToString()
                                            });
                                            IEnumerable<Dictionary<string, object>> resultWageTypeTemp = _db.GetData("PHRPYCU0300", _whereClauseWageType);
                                            resultWageType.AddRange(resultWageTypeTemp);
                                            Dictionary<string, object> _dataPayroll = new Dictionary<string, object>();
                                            _dataPayroll.Add("StartDate", PayrollDate.ToString());
                                            _dataPayroll.Add("EndDate", PayrollDate.ToString());
                                            _dataPayroll.Add("EmployeeID", itemResultEmployee["EmployeeID"].ToString());
                                            _dataPayroll.Add("WageType", _WageType.ToString());
                                            _dataPayroll.Add("Number", Convert.ToDecimal(StrNumber.ToString()));
                                            _dataPayroll.Add("Amount", StrAmount.ToString());
                                            _dataPayroll.Add("Currency", _Currency.ToString());
                                            _dataPayroll.Add("Flag", resultWageType.FirstOrDefault()["Valuation"].ToString());
                                            _dataPayroll.Add("Overwrite", resultWageType.FirstOrDefault()["Overwrite"].ToString());
                                            _dataPayroll.Add("Notes", "Generate from TM To Payroll");
                                            _dataPayroll.Add("CreateBy", _userLogin.UserName.ToString());
                                            _dataPayroll.Add("ChangeBy", _userLogin.UserName.ToString());
                                            _dataPayroll.Add("CreateDate", currentDate);
                                            _dataPayroll.Add("ChangeDate", currentDate);


                                            List<Dictionary<string, object>> ListdataPayroll = new List<Dictionary<string, object>>();
                                            ListdataPayroll.Add(_dataPayroll);
                                            _insertData.SaveTableData(_TableNamePayrollHeader, ListdataPayroll, _action, isTransact, isCloseConnection, token, ref _messagePayroll);
                                        }
                                        #endregion
                                    }
                                    #endregion
                                    #region PHRPA0015

                                    // Adds the staged value to the employee's quota history in
                                    // PHRPA0017, or prepares a new quota row when there is no
                                    // history.
                                    if (_AbsenceQuota == "1")
                                    {
                                        #region table from figure[PHRPYTMTOPY]
                                        int RemainQuota = 0;
                                        int originalQuota = 0;
                                        int Quota = 0;
                                        string _StartDeduction = string.Empty;
                                        string _EndDeduction = string.Empty;
                                        string Month = string.Empty;
                                        string Year = string.Empty;
                                        string StartDeduction = string.Empty;
                                        string _DataMode = string.Empty;
                                        #endregion

                                        #region table from PHRPA0015[HiringDate]
                                        List<WhereClause> _whereClauseEmployee = new List<WhereClause>();
                                        _whereClauseEmployee.Add(new WhereClause()
                                        {
                                            FieldName = "StartDate",
                                            Operator = WhereClauseOperator.LessThanOrEqual,
                                            TargetValue = StartDate.ToString()
                                        });
                                        _whereClauseEmployee.Add(new WhereClause()
                                        {
                                            FieldName = "EndDate",
                                            Operator = WhereClauseOperator.GreaterThanOrEqual,
                                            TargetValue = EndDate.ToString()
                                        });
                                        _whereClauseEmployee.Add(new WhereClause()
                                        {
                                            FieldName = "EmployeeID",
                                            Operator = WhereClauseOperator.Equal,
                                            TargetValue = itemResultEmployee["EmployeeID"].ToString()
                                        });
                                        // The hiring date comes from the first PHRPA0015 record
                                        // that starts on or before StartDate and ends on or after
                                        // EndDate. It is null when no such record exists.
                                        string resultPHRPA0015HiringDate = _db.GetData("PHRPA0015", _whereClauseEmployee).Select(a => a["HiringDate"].ToString()).FirstOrDefault();
                                        #endregion
                                        #region table from PHRPA0017
                                        List<Dictionary<string, object>> resultHistory = new List<Dictionary<string, object>>();
                                        List<WhereClause> _whereClauseHistory = new List<WhereClause>();
                                        _whereClauseHistory.Add(new WhereClause()
                                        {
                                            FieldName = "StartDate",
                                            Operator = WhereClauseOperator.LessThanOrEqual,
                                            TargetValue = StartDate.ToString()
                                        });
                                        _whereClauseHistory.Add(new WhereClause()
                                        {
                                            FieldName = "EndDate",
                                            Operator = WhereClauseOperator.GreaterThanOrEqual,
                                            TargetValue = EndDate.ToString()
                                        });
                                        _whereClauseHistory.Add(new WhereClause()
                                        {
                                            FieldName = "EmployeeID",
                                            Operator = WhereClauseOperator.Equal,
                                            TargetValue = itemResultEmployee["EmployeeID"].ToString()
                                        });
                                        // History is matched the same way, by employee and
                                        // covering dates only, so the first matching PHRPA0017 row
                                        // is used whatever its quota type.
                                        IEnumerable<Dictionary<string, object>> resultTemp = _db.GetData("PHRPA0017", _whereClauseHistory);
                                        resultHistory.AddRange(resultTemp);
                                        #endregion Get History

                                        #region data
                                        // The staged value must be whole-number text within the
                                        // Int16 range; "7.5" or an empty value throws and ends the
                                        // run.
                                        Quota = Convert.ToInt16(itemResultEmployee[_FieldTarget].ToString());
                                        if (resultTemp.Count() > 0)
                                        {
                                            _DataMode = "Update";
                                            // Update mode adds the quota to both counters of the
                                            // first history row and saves that row at once. For
                                            // example, RemainQuota 5 and OriginalQuota 12 with a
                                            // quota of 3 become 8 and 15.
                                            RemainQuota = Convert.ToInt32(resultHistory.FirstOrDefault()["RemainQuota"].ToString()) + Convert.ToInt16(Quota.ToString());
                                            originalQuota = Convert.ToInt32(resultHistory.FirstOrDefault()["OriginalQuota"].ToString()) + Convert.ToInt16(Quota.ToString());
                                            _StartDeduction = resultHistory.FirstOrDefault()["StartDeduction"].ToString();
                                            _EndDeduction = resultHistory.FirstOrDefault()["EndDeduction"].ToString();
                                            resultHistory[0]["OriginalQuota"] = originalQuota;
                                            resultHistory[0]["RemainQuota"] = RemainQuota;
                                            new SolreraDataTable(_db, "PHRPA0017")
                                            {
                                                FieldStructure = _db.GetTableStructure("PHRPA0017").ToList(),
                                                UpdateDataRows = resultHistory.Take(1).ToList()
                                            }.Save();
                                        }
                                        else
                                        {
                                            // Insert mode starts both counters at the quota
                                            // itself.
                                            _DataMode = "Insert";
                                            originalQuota = Convert.ToInt16(Quota.ToString());
                                            RemainQuota = Convert.ToInt16(Quota.ToString());
                                        }
                                        #region payrollDate
                                        Month = PayrollDate.Substring(6, 2);
                                        Year = PayrollDate.Substring(4, 2);
                                        // Only the first four characters of PayrollDate are used
                                        // further, as StartDeduction. A PayrollDate shorter than
                                        // eight characters makes Substring throw.
                                        StartDeduction = PayrollDate.Substring(0, 4);
                                        #endregion
                                        // Without a hiring date no new quota row is written. The
                                        // Update-mode counters above have already been saved
                                        // either way.
                                        if (!string.IsNullOrEmpty(resultPHRPA0015HiringDate))
                                        {
                                            string StartDeductionTemp = "";
                                            // Both dates are compared as integers, so both must be
                                            // all-digit text. If the hiring date is later than the
                                            // staged row's StartDate, the quota starts at the
                                            // hiring date. Otherwise it starts on the first four
                                            // characters of PayrollDate followed by 0101.
                                            if (int.Parse(resultPHRPA0015HiringDate) > int.Parse(itemResultEmployee["StartDate"].ToString()))
                                            {
                                                StartDeductionTemp = resultPHRPA0015HiringDate.ToString();
                                            }
                                            else
                                            {
                                                StartDeductionTemp = StartDeduction.ToString() + "0101";
                                            }
                                            Dictionary<string, object> _dataPayrollAbsenceQuota = new Dictionary<string, object>();
                                            _dataPayrollAbsenceQuota.Add("StartDate", StartDeductionTemp.ToString());
                                            _dataPayrollAbsenceQuota.Add("EndDate", EndDate.ToString());
                                            _dataPayrollAbsenceQuota.Add("EmployeeID", itemResultEmployee["EmployeeID"].ToString());
                                            _dataPayrollAbsenceQuota.Add("AbsenceQuotaType", _AbsenceType.ToString());
                                            _dataPayrollAbsenceQuota.Add("Sequence", "1");
                                            _dataPayrollAbsenceQuota.Add("StartDeduction", StartDeductionTemp.ToString());
                                            // _EndDeduction is read from history only in Update
                                            // mode, so a newly inserted quota gets an empty
                                            // EndDeduction.
                                            _dataPayrollAbsenceQuota.Add("EndDeduction", _EndDeduction.ToString());
                                            _dataPayrollAbsenceQuota.Add("OriginalQuota", originalQuota.ToString());
                                            _dataPayrollAbsenceQuota.Add("RemainQuota", RemainQuota.ToString());
                                            _dataPayrollAbsenceQuota.Add("Notes", "Generate from TM To Payroll");
                                            _dataPayrollAbsenceQuota.Add("CreateBy", _userLogin.UserName.ToString());
                                            _dataPayrollAbsenceQuota.Add("ChangeBy", _userLogin.UserName.ToString());
                                            _dataPayrollAbsenceQuota.Add("CreateDate", currentDate);
                                            _dataPayrollAbsenceQuota.Add("ChangeDate", currentDate);
                                            // Only Insert mode writes this row. In Update mode the
                                            // change is the counter update already saved above.
                                            if (_DataMode == "Insert")
                                            {
                                                _insertData.SaveTableData("PHRPA0017", new List<Dictionary<string, object>>() { _dataPayrollAbsenceQuota }, _action, isTransact, isCloseConnection, token, ref _messagePayroll);
                                            }
                                        }
                                        #endregion
                                    }
                                    #endregion
                                }
                            }
                            #endregion
                        }
                        // The stamp runs only if _messagePayroll.type is still None, meaning no
                        // SaveTableData call reported a message. It also runs when the Payroll/TM
                        // filter kept no rows.
                        if (_messagePayroll.type == MessageType.None) UpdateMDToPayroll(StartDate, EndDate, CompanyID, EmployeeArea
                                                , EmployeeOffice, EmployeeType, EmployeeSubType, EmployeeStatus
                                                , EmployeeIDFrom, EmployeeIDTo, PayrollDate, PayrollGroup, PayrollType
                                                , PayrollArea, PayrollClass, PayrollGrade, WorkscheduleType, ref message);
                    }
                    else
                    {
                        _res.data = "0";
                    }
                }
                catch (Exception e)
                {
                    // Any exception ends the run with success false and puts the exception text in
                    // both _res.data and _res.message.text.
                    message = e.Message;
                    _res.data = message.ToString();
                    _res.success = false;
                    _res.message.text = e.Message;
                }
            }
            #endregion
            return _valueReturn;
        }

         /// <summary>
         /// Replaces an employee's staged rows for a variant. Rows of the same employee and variant
         /// whose StartDate or EndDate falls inside the new row's period are deleted, then the
         /// given rows are inserted, both through SaveNonCommit on the same database object. Only
         /// the first entry's EmployeeID, StartDate, EndDate and Variant drive the delete. An empty
         /// list throws at the first lookup, which leads to the rollback.
         /// </summary>
         public void SaveToMDToPayroll(List<Dictionary<string, object>> data)
        {
            #region get latest record
            {
                IDatabase _db = DatabaseFactory.Create();
                // Any failure in the lookup, delete or insert is caught, and the transaction held
                // by _db is rolled back.
                try {

                    List<WhereClause> _whereClause = new List<WhereClause>();
                    _whereClause.Add(new WhereClause()
                    {
                        FieldName = "EmployeeID",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = data.FirstOrDefault()["EmployeeID"].ToString()
                    });

                    // String.Compare follows calendar order only when both dates use the same
                    // fixed-width digit format. A stored row that starts before the new period and
                    // ends after it has neither date inside the period, so it is kept. Variant
                    // must match exactly; '*' has no special meaning here.
                    IEnumerable<Dictionary<string, object>> latestRecord = _db.GetData("PHRPYTR0800", _whereClause).Where(x => ((String.Compare(x["StartDate"].ToString(), data.FirstOrDefault()["StartDate"].ToString()) >= 0 && String.Compare(x["StartDate"].ToString(), data.FirstOrDefault()["EndDate"].ToString()) <= 0) || (String.Compare(x["EndDate"].ToString(), data.FirstOrDefault()["StartDate"].ToString()) >= 0 && String.Compare(x["EndDate"].ToString(), data.FirstOrDefault()["EndDate"].ToString()) <= 0)) && x["Variant"].ToString() == data.FirstOrDefault()["Variant"].ToString());
                    if (latestRecord.Count() > 0)
                    {
                        SolreraDataTable latestRecordSolreraDataTable = new SolreraDataTable(_db, "PHRPYTR0800");
                        latestRecordSolreraDataTable.FieldStructure = _db.GetTableStructure("PHRPYTR0800").ToList();
                        latestRecordSolreraDataTable.DeleteDataRows = latestRecord.ToList();
                        latestRecordSolreraDataTable.SaveNonCommit();                        
                    }

                    SolreraDataTable _SolreraDataTable = new SolreraDataTable(_db, "PHRPYTR0800");
                    _SolreraDataTable.FieldStructure = _db.GetTableStructure("PHRPYTR0800").ToList();
                    if (_SolreraDataTable.DeleteDataRows != null)
                    {
                        _SolreraDataTable.DeleteDataRows.Clear();
                    }
                    if (_SolreraDataTable.UpdateDataRows != null)
                    {
                        _SolreraDataTable.UpdateDataRows.Clear();
                    }
                    if (_SolreraDataTable.NewDataRows != null)
                    {
                        _SolreraDataTable.NewDataRows.Clear();
                    }
                    _SolreraDataTable.NewDataRows = data.ToList();
                    // The new rows go through the same database object as the delete above, so the
                    // rollback in the catch applies to both steps.
                    _SolreraDataTable.SaveNonCommit();
                }
                catch (Exception)
                {
                    (_db as DatabaseBase).Database.RollBackTransaction();
                }
            }
            #endregion
        }

         #region TMToPY


         /// <summary>
         /// Writes PayrollDate onto staged PHRPYTR0800 rows that start on or before StartDate, end
         /// on or after EndDate and match the other filters. Variant is not part of the condition,
         /// so rows of every variant in that range are stamped. Errors are caught and lead to a
         /// rollback on _db.
         /// </summary>
         public void UpdateMDToPayroll(string StartDate, string EndDate, string CompanyID, string EmployeeArea
                                         , string EmployeeOffice, string EmployeeType, string EmployeeSubType, string EmployeeStatus
                                         , string EmployeeIDFrom, string EmployeeIDTo, string PayrollDate, string PayrollGroup, string PayrollType
                                         , string PayrollArea, string PayrollClass, string PayrollGrade, string WorkscheduleType, ref string Message)
         {
             string message = string.Empty;
             StringBuilder sb = new StringBuilder();
             IDatabase _db = DatabaseFactory.Create();
             IEnumerable<Dictionary<string, object>> _temData = new List<Dictionary<string, object>>();
             List<Dictionary<string, object>> _Data = new List<Dictionary<string, object>>();

             try
             {
                 DataConfigSection _config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                 string EmployeeIDFromNew = "00000000";
                 string EmployeeIDToNew = "99999999";
                 if (EmployeeIDFrom != "")
                 {
                     EmployeeIDFromNew = EmployeeIDFrom;
                     if (EmployeeIDTo != "")
                     {
                         EmployeeIDToNew = EmployeeIDTo;
                     }
                     else
                     {
                         EmployeeIDToNew = EmployeeIDFrom;
                     }
                 }
                 // {0} is the new PayrollDate. The remaining placeholders follow the filter order,
                 // use the empty-means-any rule and share the employee ID range defaults of the
                 // loading queries.
                 string _query = string.Format(@"UPDATE  dbo.PHRPYTR0800 SET PayrollDate = '{0}' WHERE StartDate <= '{1}' AND EndDate >= '{2}' AND EmployeeStatus = '{3}' AND (CompanyID = '{4}' OR '{5}' = '') AND (EmployeeArea = '{6}' OR '{7}' = '') AND (EmployeeOffice = '{8}' OR '{9}' = '') AND (EmployeeType  = '{10}' OR '{11}' = '') AND (EmployeeSubType =  '{12}' OR '{13}' = '') AND (PayrollGroup  = '{14}' OR '{15}' = '') AND (PayrollType  = '{16}' OR '{17}' = '') AND (PayrollArea  = '{18}' OR '{19}' = '') AND (PayrollClass  = '{20}' OR '{21}' = '') AND (PayrollGrade  = '{22}' OR '{23}' = '') AND (WorkScheduleType = '{24}' OR '{25}' = '') AND (EmployeeID >= '{26}' AND EmployeeID <= '{27}') "
                     , SqlArgs(PayrollDate, StartDate, EndDate, EmployeeStatus, CompanyID, CompanyID, EmployeeArea, EmployeeArea, EmployeeOffice, EmployeeOffice
                     , EmployeeType, EmployeeType, EmployeeSubType, EmployeeSubType, PayrollGroup, PayrollGroup, PayrollType, PayrollType
                     , PayrollArea, PayrollArea, PayrollClass, PayrollClass, PayrollGrade, PayrollGrade, WorkscheduleType, WorkscheduleType, EmployeeIDFromNew, EmployeeIDToNew)
                              );
                 DbParameter[] dbParamIn = new DbParameter[0];
                 DbParameter[] dbParamOut = new DbParameter[0];
                 DbAccess _dbAccess = new DbAccess(_config.DatabaseType, _config.Server, _config.Database, _config.User, _config.Password);
                 sb.Append(_query);
                 _dbAccess.ExecuteNonQuery(dbParamIn, ref dbParamOut, true, sb.ToString(), ref message);
                 _temData = _dbAccess.ExecuteToDictionary(dbParamIn, ref dbParamOut, sb.ToString(), ref message);

                 _Data.AddRange(_temData);
             }
             catch (Exception e)
             {
                 message = e.Message;
                 (_db as DatabaseBase).Database.RollBackTransaction();
             }
         }
         #endregion


         #region delete
         /// <summary>
         /// Deletes staged PHRPYTR0800 rows that start on or before StartDate, end on or after
         /// EndDate and match the filters. Variant matches an equal value, any value when empty, or
         /// rows stored as '*'. Errors are caught, their text goes to deleteMessage, and _db's
         /// transaction is rolled back.
         /// </summary>
         public void DeleteRecordMdToPayroll(string StartDate, string EndDate, string CompanyID, string EmployeeArea
                                         , string EmployeeOffice, string EmployeeType, string EmployeeSubType, string EmployeeStatus
                                         , string EmployeeIDFrom, string EmployeeIDTo, string PayrollDate, string PayrollGroup, string PayrollType
                                         , string PayrollArea, string PayrollClass, string PayrollGrade, string WorkscheduleType, String Variant, ref string message)
         {
             string deleteMessage = string.Empty;
             StringBuilder sb = new StringBuilder();
             IDatabase _db = DatabaseFactory.Create();
             IEnumerable<Dictionary<string, object>> _temData = new List<Dictionary<string, object>>();
             List<Dictionary<string, object>> _Data = new List<Dictionary<string, object>>();

             try
             {
                 DataConfigSection _config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                 string EmployeeIDFromNew = "00000000";
                 string EmployeeIDToNew = "99999999";
                 if (EmployeeIDFrom != "")
                 {
                     EmployeeIDFromNew = EmployeeIDFrom;
                     if (EmployeeIDTo != "")
                     {
                         EmployeeIDToNew = EmployeeIDTo;
                     }
                     else
                     {
                         EmployeeIDToNew = EmployeeIDFrom;
                     }
                 }
                 // A staged row that begins after StartDate or ends before EndDate is not deleted,
                 // even when it overlaps the period.
                 string _query = string.Format(@"DELETE FROM dbo.PHRPYTR0800 WHERE StartDate <= '{0}' AND EndDate >= '{1}' AND EmployeeStatus = '{2}' AND (CompanyID = '{3}' OR '{4}' = '') AND (EmployeeArea = '{5}' OR '{6}' = '') AND (EmployeeOffice = '{7}' OR '{8}' = '') AND (EmployeeType  = '{9}' OR '{10}' = '') AND (EmployeeSubType =  '{11}' OR '{12}' = '') AND (PayrollGroup  = '{13}' OR '{14}' = '') AND (PayrollType  = '{15}' OR '{16}' = '') AND (PayrollArea  = '{17}' OR '{18}' = '') AND (PayrollClass  = '{19}' OR '{20}' = '') AND (PayrollGrade  = '{21}' OR '{22}' = '') AND (WorkScheduleType = '{23}' OR '{24}' = '') AND ('{25}' = Variant OR '{26}' = '' OR '*' = variant) AND (EmployeeID >= '{27}' AND EmployeeID <= '{28}') "
                     , SqlArgs(StartDate, EndDate, EmployeeStatus, CompanyID, CompanyID, EmployeeArea, EmployeeArea, EmployeeOffice, EmployeeOffice
                     , EmployeeType, EmployeeType, EmployeeSubType, EmployeeSubType, PayrollGroup, PayrollGroup, PayrollType, PayrollType
                     , PayrollArea, PayrollArea, PayrollClass, PayrollClass, PayrollGrade, PayrollGrade, WorkscheduleType, WorkscheduleType, Variant, Variant, EmployeeIDFromNew, EmployeeIDToNew)
                              );
                 DbParameter[] dbParamIn = new DbParameter[0];
                 DbParameter[] dbParamOut = new DbParameter[0];
                 DbAccess _dbAccess = new DbAccess(_config.DatabaseType, _config.Server, _config.Database, _config.User, _config.Password);
                 sb.Append(_query);
                 _dbAccess.ExecuteNonQuery(dbParamIn, ref dbParamOut,true, sb.ToString(), ref deleteMessage);
                 _temData = _dbAccess.ExecuteToDictionary(dbParamIn, ref dbParamOut, sb.ToString(), ref deleteMessage);

                 _Data.AddRange(_temData);
             }
             catch (Exception e)
             {
                 deleteMessage = e.Message;
                 (_db as DatabaseBase).Database.RollBackTransaction();
             }
         }

         #endregion
    }
}
