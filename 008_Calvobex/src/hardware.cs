/*
 * Reads hardware identifiers through WMI and the network stack and packs them into two small value
 * types. GetBiosIdentity takes Manufacturer and Product from the first Win32_BaseBoard instance.
 * GetBoardIdentity walks from a processor to its related system slot and physical package, and
 * reads that package's Manufacturer and Version. GetMacAddress returns the address of the first
 * active non-loopback adapter. Both identity lookups throw a plain Exception when either field is
 * still empty, so callers get a complete pair or an exception, and the identity types compare and
 * hash by value.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime;

internal static class HardwareInfo
{
    /// <summary>
    /// Only the first board object is examined, because the outer loop breaks after reading that
    /// object's properties even if one value is still missing.
    /// </summary>
    internal static BiosIdentity GetBiosIdentity()
    {
        BiosIdentity temInfo = new BiosIdentity();

        ManagementObjectSearcher searcher = new ManagementObjectSearcher(String.Format("SELECT * FROM Win32_BaseBoard"));


        foreach (ManagementObject wmi in searcher.Get())
        {
            foreach (PropertyData data in wmi.Properties)
            {
                if (data.Name.Equals("Manufacturer"))
                {
                    // Board Manufacturer is stored as Vendor and Product as Version.
                    temInfo.Vendor = data.Value.ToString();
                }
                else if (data.Name.Equals("Product"))
                {
                    temInfo.Version = data.Value.ToString();
                }

                // Stops scanning the property list as soon as both fields hold text.
                if (!String.IsNullOrEmpty(temInfo.Vendor)
                    && !String.IsNullOrEmpty(temInfo.Version))
                {
                    break;
                }
            }

            break;
        }

        // An empty Manufacturer or Product makes the whole call fail rather than return a partial
        // identity.
        if (!temInfo.IsComplete())
        {
            throw new Exception("Invalid BoardInfo");
        }
        return temInfo;
    }

    internal static BoardIdentity GetBoardIdentity()
    {
        BoardIdentity temInfo = new BoardIdentity();
        // Each nested loop ends with an unconditional break, so only the first processor, its
        // first related slot and that slot's first package are used. If any level yields nothing,
        // both fields stay empty and the call throws.
        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(String.Format("Select * From Win32_Processor")))
        {
            foreach (ManagementObject wmi in searcher.Get())
            {
                foreach (ManagementObject obj in wmi.GetRelated("Win32_SystemSlot"))
                {
                    foreach (ManagementObject obj2 in obj.GetRelated("Win32_PhysicalPackage"))
                    {
                        foreach (PropertyData data in obj2.Properties)
                        {
                            if (data.Name.Equals("Manufacturer"))
                            {
                                // Package Manufacturer goes into Uuid and package Version into
                                // SerialNumber.
                                temInfo.Uuid = data.Value.ToString();
                            }
                            else if (data.Name.Equals("Version"))
                            {
                                temInfo.SerialNumber = data.Value.ToString();
                            }

                            if (temInfo.IsComplete())
                            {
                                break;
                            }
                        }

                        break;
                    }

                    break;
                }

                break;
            }
        }

        if (!temInfo.IsComplete())
        {
            throw new Exception("Invalid CPUInfo");
        }
        // Trimming runs after the completeness check, so that check sees the raw WMI values.
        temInfo.Uuid = StringTrimmer.TrimTruncate(temInfo.Uuid);
        temInfo.SerialNumber = StringTrimmer.TrimTruncate(temInfo.SerialNumber);

        return temInfo;
    }

    internal static string GetMacAddress()
    {
        NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
        // Adapters are checked in the order GetAllNetworkInterfaces returns them.
        // PhysicalAddress.ToString gives bare hex digits such as 001A2B3C4D5E. The result is null
        // when no adapter qualifies.
        return nics.Where(p => p.OperationalStatus == OperationalStatus.Up && p.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                   .Select(p => p.GetPhysicalAddress().ToString()).FirstOrDefault();
    }

}

/// <summary>
/// Pairs two strings that are compared and hashed by value.
/// </summary>
internal class BoardIdentity
{
    private string m_Uuid;
    private string m_SerialNumber;
    internal string Uuid
    {
        get
        {
            return m_Uuid;
        }
        set
        {
            m_Uuid = value;
        }
    }

    internal string SerialNumber
    {
        get
        {
            return m_SerialNumber;
        }
        set
        {
            m_SerialNumber = value;
        }
    }

    /// <summary>
    /// Starting with empty strings instead of null keeps IsComplete false until both values are
    /// set. It also lets GetHashCode call methods on both fields.
    /// </summary>
    internal BoardIdentity()
    {
        Uuid = string.Empty;
        SerialNumber = string.Empty;
    }

    internal bool IsComplete()
    {
        if (String.IsNullOrEmpty(Uuid) == true
       || String.IsNullOrEmpty(SerialNumber) == true)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A null argument leaves the current values unchanged.
    /// </summary>
    internal void CopyFrom(BoardIdentity data)
    {
        if (data == null)
        {
            return;
        }

        Uuid = data.Uuid;
        SerialNumber = data.SerialNumber;
    }

    public override bool Equals(object obj)
    {
        BoardIdentity temInfo = obj as BoardIdentity;
        if (temInfo == null)
        {
            return false;
        }

        // String == is ordinal and case-sensitive, so "Intel" and "INTEL" differ.
        if (Uuid == temInfo.Uuid
            && SerialNumber == temInfo.SerialNumber)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// XOR gives equal objects equal hashes. Swapped values, such as ("a","b") and ("b","a"), also
    /// collide without being equal.
    /// </summary>
    public override int GetHashCode()
    {
        return Uuid.GetHashCode() ^ SerialNumber.GetHashCode();
    }
}

/// <summary>
/// Same shape as BoardIdentity, filled by GetBiosIdentity from the board's Manufacturer and
/// Product.
/// </summary>
internal class BiosIdentity
{
    private string m_Vendor;
    private string m_Version;
    internal string Vendor
    {
        get
        {
            return m_Vendor;
        }
        set
        {
            m_Vendor = value;
        }
    }

    internal string Version
    {
        get
        {
            return m_Version;
        }
        set
        {
            m_Version = value;
        }
    }

    internal BiosIdentity()
    {
        Vendor = string.Empty;
        Version = string.Empty;
    }

    /// <summary>
    /// A field counts as missing when it is null or empty; whitespace alone counts as present.
    /// </summary>
    internal bool IsComplete()
    {
        if (String.IsNullOrEmpty(Vendor) == true
            || String.IsNullOrEmpty(Version) == true)
        {
            return false;
        }

        return true;
    }

    internal void CopyFrom(BiosIdentity data)
    {
        if (data == null)
        {
            return;
        }

        Vendor = data.Vendor;
        Version = data.Version;
    }

    public override bool Equals(object obj)
    {
        BiosIdentity temInfo = obj as BiosIdentity;
        if (temInfo == null)
        {
            return false;
        }

        if (Vendor == temInfo.Vendor
            && Version == temInfo.Version)
        {
            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Assumes both fields are non-null, as the constructor leaves them.
        return Vendor.GetHashCode() ^ Version.GetHashCode();
    }
}
