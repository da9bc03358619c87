/*
 * Flat record of an employee's place in the organisation: department, designation, level, grade,
 * supervisor and head of department, locations and employment status.
 */
using System;

namespace ESS_Mobile.Models
{
    public class OrganisationDetails
    {
        public string BaseLocationName { get; set; }
        public string Cadre { get; set; }
        public string CostCenterCode { get; set; }
        public string DepartmentFullName { get; set; }
        public string DepartmentName { get; set; }
        public string Designation { get; set; }
        public string DesignationCode { get; set; }
        public string DivisionName { get; set; }
        public string EmployeeNumber { get; set; }
        public string EmployeeName { get; set; }
        /// <summary>
        /// Binary content carried as Base64 text, so the whole record stays textual.
        /// </summary>
        public string Base64String { get; set; }
        public string EmployeeType { get; set; }
        public string EmploymentType { get; set; }
        public string FunctionName { get; set; }
        /// <summary>
        /// Grade, LevelOrder and the HasLeft and IsGMAndAbove flags are nullable, so an unset value
        /// stays distinct from 0 or false.
        /// </summary>
        public Nullable<decimal> Grade { get; set; }
        public Nullable<bool> HasLeft { get; set; }
        public string HODEmployeeNumber { get; set; }
        public string HodFullName { get; set; }
        public string HodOfficeEmailId { get; set; }
        /// <summary>
        /// Not nullable, unlike the other flags: when unset it reads as false.
        /// </summary>
        public bool IsFieldStaff { get; set; }
        public Nullable<bool> IsGMAndAbove { get; set; }
        /// <summary>
        /// Dates are plain strings here; nothing in this class parses or checks their format.
        /// </summary>
        public string JoinDate { get; set; }
        public string LeftDate { get; set; }
        public string LevelCode { get; set; }
        public string LevelFullName { get; set; }
        public Nullable<int> LevelOrder { get; set; }
        public string OfficeEmailId { get; set; }
        public string SubDepartmentName { get; set; }
        public string SupervisorEmployeeNumber { get; set; }
        public string SupervisorFullName { get; set; }
        public string SupervisorOfficeEmailId { get; set; }
        public string WorkLocationName { get; set; }
    }
}
