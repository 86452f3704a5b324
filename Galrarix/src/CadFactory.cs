/*
 * Finds a running 3D CAD application by scanning process names and returns the matching
 * ICadSoftObj implementation. If none is found, it throws NotSupportedException. The public
 * parameterless GetCadSoftObj maps each recognized process name to a short key and hands it to the
 * private overload, which builds the concrete object. The file also declares attribute holders: a
 * keyed dictionary of AttributeValue entries, and a single keyed entry.
 */
using Galrarix.CAD;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace Galrarix
{
    public class CadFactory
    {
        static ICadSoftObj GetCadSoftObj(string CadKey)
        {
            ICadSoftObj CadObj;
            // Lowering the key makes matching case-insensitive, so "SW" and "sw" both give
            // SolidWorks. A null key throws NullReferenceException here.
            switch (CadKey.ToLower())
            { 
                case "sw":
                    CadObj = new Galrarix.CAD.SolidWorks();
                    break;
                case "catia":
                    CadObj = new Galrarix.CAD.Catia();
                    break;
                case "ug":
                    CadObj = new Galrarix.CAD.UG_NX();
                    break;
                case "proe":
                    CadObj = new Galrarix.CAD.ProE_Creo();
                    break;
                default:
                    CadObj = null;
                    break;
            }
            // Unknown keys reach the default branch as null and are turned into
            // NotSupportedException, so callers never receive null.
            if (CadObj == null)
            {
                throw new NotSupportedException("与三维CAD软件通讯失败！");
            }
            else
            {
                return CadObj;
            }
        }
        public static ICadSoftObj GetCadSoftObj()
        {
            ICadSoftObj CadObj = null;
            // All processes are checked without breaking out early. Each later match replaces
            // CadObj and builds a new object, so when several CAD programs run, the last matching
            // process found wins.
            foreach (Process thisproc in Process.GetProcesses())
            {
                if (thisproc.ProcessName.Equals("sldworks", StringComparison.OrdinalIgnoreCase))
                {
                    //->solidwork
                    CadObj = GetCadSoftObj("sw");
                }
                if (thisproc.ProcessName.Equals("cnext", StringComparison.OrdinalIgnoreCase))
                {
                    //->Catia
                    CadObj = GetCadSoftObj("catia");
                }
                if (thisproc.ProcessName.Equals("ugraf", StringComparison.OrdinalIgnoreCase))
                {
                    //->UG NX
                    CadObj = GetCadSoftObj("ug");
                }
                if (thisproc.ProcessName.Equals("xtop", StringComparison.OrdinalIgnoreCase))
                {
                    //->Pro/E
                    CadObj = GetCadSoftObj("proe");
                }
            }
            if (CadObj == null)
            {
                throw new NotSupportedException("未能检测到已经打开的三维CAD软件，请先打开三维CAD软件，再次点击生成模型！");
            }
            return CadObj;
        }
    }
    public class AttributeDictionary
    {
        public string Key { get; set; }
        public Dictionary<string,AttributeValue> AttributeList { get; set; }
    }
    public class AttributeDicObject
    {
        public string Key { get; set; }
        public AttributeValue AttributeObj { get; set; }
    }
    public class AttributeValue
    {
        /// <summary>
        /// AttValue and AttSolveValue stay null until assigned.
        /// </summary>
        public AttributeValue()
        {
            bGeneralPPT = false;
            iType = 0;
            IsExist = false;
        }
        public string AttValue { get; set; }
        public string AttSolveValue { get; set; }
        public bool bGeneralPPT { get; set; }
        public bool IsExist { get; set; }
        public int iType { get; set; }
    }
}
