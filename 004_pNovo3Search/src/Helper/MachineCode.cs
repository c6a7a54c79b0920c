using System;
using System.Management;
using System.Text;

namespace pNovo3_Search.Helper
{
    public class MachineCode
    {
        /// <summary>
        /// The processor id and the main board's serial number, read through WMI.
        /// </summary>
        public string Get_Code()
        {
            return get_wmi("Win32_Processor", "ProcessorId") + get_wmi("Win32_BaseBoard", "SerialNumber");
        }

        private string get_wmi(string table, string property)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select " + property + " From " + table);
            foreach (ManagementObject mo in searcher.Get())
            {
                return Convert.ToString(mo[property]).Trim();
            }
            return "";
        }

        /// <summary>
        /// The MD5 digest of str in Base64.
        /// </summary>
        public string MD5_PWD(string str)
        {
            return Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(str)));
        }

        /// <summary>
        /// The MD5 digest of str as 32 lower-case hex digits.
        /// </summary>
        public string MD5(string str)
        {
            return Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(str)));
        }
    }
}
