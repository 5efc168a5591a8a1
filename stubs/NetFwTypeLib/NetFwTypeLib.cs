// Stand-in do Firewall do Windows (NetFwTypeLib, o interop de hnetcfg.dll) para o Mono: só o que o FirewallBusiness chama.
// O estado vem do registro, onde o Windows guarda a política do firewall:
//   HKLM\SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\{DomainProfile,StandardProfile,PublicProfile}\EnableFirewall (DWORD; ausente = ligado)
// e os perfis ativos, das categorias das redes conhecidas:
//   HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Profiles\{guid}\Category (0 Pública, 1 Privada, 2 Domínio; nenhuma = Pública).
// Sem o ProgID HNetCfg.FwPolicy2 no Mono, a política cria-se com new NetFwPolicy2Class().
using System;
using Microsoft.Win32;

namespace NetFwTypeLib
{
    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
        NET_FW_PROFILE2_ALL = 2147483647
    }

    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { get; }
        bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType);
    }

    public class NetFwPolicy2Class : INetFwPolicy2
    {
        const string Policy = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\";
        const string Networks = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Profiles";

        public int CurrentProfileTypes
        {
            get
            {
                int types = 0;
                // Every network remembered in the registry is counted, connected or not, unlike
                // Windows, which reports only the profiles of currently connected networks.
                using (var k = Registry.LocalMachine.OpenSubKey(Networks))
                    if (k != null)
                        foreach (var name in k.GetSubKeyNames())
                            using (var p = k.OpenSubKey(name))
                            {
                                int cat = Convert.ToInt32(p.GetValue("Category", 0));
                                types |= (int)(cat == 2 ? NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN : cat == 1 ? NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE : NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                            }
                return types == 0 ? (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC : types;
            }
        }

        public bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType)
        {
            string key;
            switch (profileType)
            {
                case NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN: key = "DomainProfile"; break;
                case NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE: key = "StandardProfile"; break;
                case NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC: key = "PublicProfile"; break;
                default: throw new ArgumentException("E_INVALIDARG", "profileType");
            }
            using (var k = Registry.LocalMachine.OpenSubKey(Policy + key))
                return k == null || Convert.ToInt32(k.GetValue("EnableFirewall", 1)) != 0;
        }
    }
}
