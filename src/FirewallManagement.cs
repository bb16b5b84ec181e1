using System;
using System.Reflection;

using NetFwTypeLib;

namespace CDInstallHelper
{
	class FirewallManagement
	{
        
        /// <summary>
        /// One shared policy object is created when the class is first used. If the COM object
        /// cannot be created, every member of the class fails with a type initialization error.
        /// </summary>
        static INetFwPolicy2 fireWallPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

        /// <summary>
        /// Description: Gibt einem Process die Berechtigung die Firewall zu durchbrechen
        /// </summary>
        /// <param name="path">Pfad wo die .exe oder .dll liegt</param>
        /// <param name="service">Process Bzw. Dateiname der .exe oder .dll Datei</param>
        /// <returns></returns>
        public static bool AuthorizeProgram(string path, string service)
		{
			
			INetFwRule fireWallRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));

            fireWallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            // The rule name comes from the file's description and version, and the file must
            // already exist at path+service or this call throws outside the try.
            fireWallRule.Name = FileManagement.GetServiceDescriptionWithFileVersion(path , service);
            // The path is concatenated without a separator, so path must end with a backslash.
            fireWallRule.ApplicationName = path + service;
            fireWallRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
            // int.MaxValue sets every profile bit, so the rule applies to domain, private and
            // public networks.
            fireWallRule.Profiles = int.MaxValue;
            fireWallRule.Enabled = true;
			
			try
			{
				// Adding does not check for an existing rule, so running install twice creates
				// duplicate rules with the same name.
				fireWallPolicy.Rules.Add(fireWallRule);
                MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, fireWallRule.Name);
			}
			catch (Exception e)
			{
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, e.Message, service);
				return false;
			}
			return true;
		}

        /// <summary>
        /// Description: Entfernt Regel aus der Windows Firewall
        /// </summary>
        /// <param name="path">Pfad wo die .exe oder .dll liegt</param>
        /// <param name="service">Process Bzw. Dateiname der .exe oder .dll Datei</param>
        public static void RemoveAuthorizedApplication(string path, string service)
        {

            if (CheckFireWallRuleExists(FileManagement.GetServiceDescriptionWithFileVersion(path, service)))
            {
                // Rules.Remove deletes by name, so with duplicate names the existence check passes
                // again on a later call.
                fireWallPolicy.Rules.Remove(FileManagement.GetServiceDescriptionWithFileVersion(path, service));
                MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, service);
            }

        }

        /// <summary>
        /// Description: Prüft ob FirewallRegel vorhanden ist
        /// </summary>
        /// <param name="ruleName">Name der Regel</param>
        /// <returns></returns>
        public static bool CheckFireWallRuleExists(string ruleName)
        {
            foreach (INetFwRule rule in fireWallPolicy.Rules)
            {
                // The name comparison is exact and case-sensitive.
                if (rule.Name == ruleName)
                {
                    MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, "EXIST", ruleName);
                    return true;
                }
            }
            MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name,"NOT EXIST", ruleName);
            return false;
        }


	}
}
