/*
 * Applies IESafeSet's ActiveX settings to a fixed list of class IDs and always passes.
 * IESafeSet.InitActiveX supplies one registry key, and that key is handed to SetActiveX once for
 * each ID.
 */
using IPCCheckServer.Bizlogic;
using MessageObject;
using MessageObject.Bizlogic;
using Microsoft.Win32;
using System.Collections.Generic;

namespace IPCCheckServer.CheckBizlogic
{
    [CheckMethod(GName = CheckGroup.h系统检测, Des_CN = "设置安全级别", Xh = 5, AreaFlag = "nomoralsys")]
    public class WebSafeSet : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            // Only the keys, which are CLSIDs, are passed on; the values are never read here.
            // Dictionary.Add throws on a duplicate key, so listing an ID twice makes Check throw
            // before any setting is applied.
            var activeXIds = new Dictionary<string, string>();
            activeXIds.Add("{3AC81510-3D02-4C49-BF32-22BA5C27E26B}", "dotnetcorp.boplatform");
            activeXIds.Add("{2BABB6A3-05A8-4C8C-8631-61C6D466823A}", "dotnetcorp.boplatform");
            activeXIds.Add("{5BC4459C-B0BE-4E3A-9FBF-E5709E4DBDFA}", "dotnetcorp.boplatform");
            activeXIds.Add("{724DE4A8-F602-4FC0-8CB2-19910D67E38B}", "dotnetcorp.boplatform");
            activeXIds.Add("{51A6E27F-F2BA-473A-A697-97A569083E3B}", "dotnetcorp.boplatform");
            activeXIds.Add("{C26A0325-435E-45A4-A6F0-CDB8998A7861}", "dotnetcorp.boplatform");
            activeXIds.Add("{EEA314FD-5AEE-4A03-8065-DF28B515278B}", "dotnetcorp.boplatform");
            activeXIds.Add("{B6AD4E59-8237-4970-B2F0-E449A13E0402}", "dotnetcorp.boplatform");
            activeXIds.Add("{8454D3FD-86A8-41C1-AE4F-461D3C6019C1}", "dotnetcorp.boplatform");
            activeXIds.Add("{8399639B-EAC0-CA55-4E2A-6D9DEFFB433E}", "dotnetcorp.boplatform");
            activeXIds.Add("{2122FE0E-05CF-4DD3-AFE5-8E49E2F409F9}", "dotnetcorp.boplatform");
            activeXIds.Add("{CAB08A0B-F0B9-42A6-9B0C-75C13077F703}", "dotnetcorp.boplatform");
            activeXIds.Add("{67B3D82E-87FD-4ED7-8F3B-4CC4E64673DD}", "dotnetcorp.boplatform");
            activeXIds.Add("{52945984-778F-4BBB-10BB-DC391354CF0F}", "dotnetcorp.boplatform");
            activeXIds.Add("{28F2EABE-897C-4BEE-B1F6-E03A1573C94C}", "dotnetcorp.bocontrol");
            activeXIds.Add("{3BC0D56E-AD34-4C19-8563-713C60892F20}", "dotnetcorp.bocontrol");
            activeXIds.Add("{04FEE4F2-C7E5-41E8-881B-B5E6055F3BC2}", "dotnetcorp.boplatform");
            activeXIds.Add("{EAC8183E-6CE2-11D7-A0C3-00A0C908E72D}", "dotnetcorp.boplatform");
            activeXIds.Add("{77AC04B3-47C9-4450-830D-863E579C2274}", "dotnetcorp.boplatform");
            activeXIds.Add("{6EE98E75-0702-47F6-A939-4BD90CF81A63}", "dotnetcorp.bocontrol");


            // The same key from InitActiveX is passed to every SetActiveX call.
            RegistryKey software = IESafeSet.InitActiveX();

            // Dictionary enumeration order is not guaranteed, so the IDs may be applied in any
            // order.
            foreach (var ks in activeXIds)
            {
                IESafeSet.SetActiveX(software, ks.Key);
            }
            // True whatever SetActiveX did for each ID.
            return new ChkMsg { rtnResut = true };

        }
    }
}
