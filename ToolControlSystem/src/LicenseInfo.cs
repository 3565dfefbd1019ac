/*
 * Computes a license's entitlements from either of two shapes: a legacy license, recognized by a
 * non-null ExpirationDate inherited from LicenseInfoLegacy, or a list of LicenseProductInfo
 * products. Each entitlement property checks the legacy case first and answers it from
 * IsLegacyExpired. Otherwise it aggregates over Products, and a null list means no entitlement.
 * GetOverridesForSerialization chooses XML attribute overrides by LicenseSignatureVersion, so
 * older licenses serialize without the members they lacked.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;


namespace ToolControlSystem
{
  [Serializable]
  [XmlInclude( typeof( LicenseInfoLegacy ) )]
  public class LicenseInfo : LicenseInfoLegacy
  {
    #region - Constructor and Constants
    public LicenseInfo()
    {
    }


    [XmlIgnore]
    public const int CurrentLicenseSignatureVersion = 2;


    /// <summary>
    /// Defaults to 0, so a license read from XML without this element is treated as version 0 by
    /// GetOverridesForSerialization.
    /// </summary>
    public int LicenseSignatureVersion { get; set; } = 0;
    #endregion


    [XmlIgnore]
    public bool IsLegacy => ExpirationDate != null;


    [XmlIgnore]
    public bool IsLegacyExpired
    {
      get
      {
        if( IsLegacy )
        {
          // The parsed date plus one day is compared with today's date. For a parsed day D at
          // midnight, the license is still valid on D+1 and counts as expired from D+2.
          return LicenseProductInfo.ExpirationDateParse( ExpirationDate )
                                   .AddDays( 1 ) < DateTime.Now.Date;
        }

        return false;
      }
    }


    [XmlArray]
    public List<LicenseProductInfo> Products { get; set; }


    [XmlIgnore]
    public bool CustomerApiEnabled => Products?.Any( p => p.AllowCustomerApi
                                                          && !p.IsExpired ) == true;


    [XmlIgnore]
    public DateTime ExpirationDateTime
    {
      get
      {
        List<DateTime> expirationDates = new List<DateTime>();
        if( IsLegacy )
        {
          expirationDates.Add( LicenseProductInfo.ExpirationDateParse( ExpirationDate ) );
        }

        if( Products != null )
        {
          // Products contribute their SupportExpirationDate rather than a product expiry, so the
          // result is the earliest support expiry, taking the legacy date into account as well
          // when both exist.
          expirationDates.AddRange( Products.Select( p => LicenseProductInfo.ExpirationDateParse( p.SupportExpirationDate ) ) );
        }

        if( expirationDates.Count > 0 )
        {
          return expirationDates.Min();
        }

        // With neither a legacy date nor any products, a fixed early date is returned.
        return new DateTime( 2000, 1, 1 );
      }
    }


    [XmlIgnore]
    public bool AllowServiceInstallation
    {
      get
      {
        if( IsLegacy )
        {
          return !IsLegacyExpired;
        }

        if( Products != null )
        {
          // Products whose demo has expired are excluded, and one remaining product that allows
          // service installation is enough.
          return Products.Any( p => p.AllowServiceInstallation
                                    && !p.IsDemoExpired );
        }

        return false;
      }
    }


    [XmlIgnore]
    public bool IsServiceDemoExpired
    {
      get
      {
        if( IsLegacy )
        {
          return !IsLegacyExpired;
        }

        if( Products != null )
        {
          return Products.Any( p => p.AllowServiceInstallation
                                    && p.IsDemoExpired );
        }

        return false;
      }
    }


    [XmlIgnore]
    public bool AllowToolCribInstance
    {
      get
      {
        if( IsLegacy )
        {
          return !IsLegacyExpired;
        }

        if( Products != null )
        {
          return Products.Any( p => !p.IsDemoExpired
                                    && p.NumberOfToolCribInstances > 0 );
        }

        return false;
      }
    }


    [XmlIgnore]
    public bool IsToolCribInstanceDemoExpired
    {
      get
      {
        if( IsLegacy )
        {
          return !IsLegacyExpired;
        }

        if( Products != null )
        {
          // Counts only products that actually grant tool crib instances, so an expired demo of
          // some other product does not make this true.
          return Products.Any( p => p.IsDemoExpired
                                    && p.NumberOfToolCribInstances > 0 );
        }

        return false;
      }
    }


    [XmlIgnore]
    public int NumberOfToolCribInstances
    {
      get
      {
        if( IsLegacy )
        {
          if( !IsLegacyExpired )
            return ToolCribInstancesMaximum;

          return 0;
        }

        if( Products != null )
        {
          // Sums instances over products whose demo has not expired. For example, products
          // granting 2 and 3 instances, where the second is demo-expired, give 2.
          return Products.Where( p => !p.IsDemoExpired )
                         .Sum( p => p.NumberOfToolCribInstances );
        }

        return 0;
      }
    }


    [XmlIgnore]
    public int NumberOfToolCribSeats
    {
      get
      {
        if( !IsLegacy && Products != null )
        {
          // Seats are summed over products that are not expired, which is a different filter from
          // the demo filter used for instances, and then the instance total is subtracted. For
          // example, 10 seats and 2 instances give 8. A legacy license always reports 0.
          return Products.Where( p => !p.IsExpired ).Sum( p => p.NumberOfToolCribSeats ) - NumberOfToolCribInstances;
        }

        return 0;
      }
    }


    [XmlIgnore]
    public int NumberOfApiUsers
    {
      get
      {
        // For example, two unexpired products with 2 and 3 additional users, one of which allows
        // the customer API, give 5 plus 1, so 6.
        int numberOfApiUsers = Products?.Where( p => !p.IsExpired )
                                       .Sum( p => p.AdditionalApiUsers )
                               ?? 0;
        if( CustomerApiEnabled )
        {
          numberOfApiUsers++;
        }

        return numberOfApiUsers;
      }
    }


    public XmlAttributeOverrides GetOverridesForSerialization()
    {
      if( IsLegacy )
      {
        return GetOverridesForLegacySerialization();
      }

      // Each older version builds on the exclusions of every newer version, so version 0 also
      // hides what version 1 hides.
      switch( LicenseSignatureVersion )
      {
        case 0:
          return GetOverridesForVersion0Serialization();
        case 1:
          return GetOverridesForVersion1Serialization();
        case CurrentLicenseSignatureVersion:
          // No overrides to the way the most current version is serialized
          break;
        default:
          Log.Write( $"{nameof( LicenseSignatureVersion )}: {LicenseSignatureVersion}; {nameof( CurrentLicenseSignatureVersion )}: {CurrentLicenseSignatureVersion}" );
          break;
      }

      // The current version and any unknown version both arrive here and return null, meaning no
      // overrides.
      return null!;
    }


    /// <summary>
    /// Legacy licenses additionally hide Products and then reuse the version 0 step. As a result
    /// they also hide IsNotDemo, LicenseSignatureVersion and AdditionalApiUsers.
    /// </summary>
    XmlAttributeOverrides GetOverridesForLegacySerialization()
    {
      XmlAttributeOverrides overridesLegacy = new XmlAttributeOverrides();

      XmlAttributes attributesLegacy = new XmlAttributes
                                       {
                                         XmlIgnore = true
                                       };
      attributesLegacy.XmlElements.Add( new XmlElementAttribute( nameof( Products ) ) );
      overridesLegacy.Add( typeof( LicenseInfo ),
                           nameof( Products ),
                           attributesLegacy );

      return GetOverridesForVersion0Serialization( overridesLegacy );
    }


    /// <summary>
    /// Hides IsNotDemo and LicenseSignatureVersion, then passes the same overrides object on to the
    /// version 1 step.
    /// </summary>
    XmlAttributeOverrides GetOverridesForVersion0Serialization( XmlAttributeOverrides? overrides = null )
    {
      overrides ??= new XmlAttributeOverrides();
      XmlAttributes attributesV0 = new XmlAttributes
                                   {
                                     XmlIgnore = true
                                   };
      attributesV0.XmlElements.Add( new XmlElementAttribute( nameof( LicenseProductInfo.IsNotDemo ) ) );
      overrides.Add( typeof( LicenseProductInfo ),
                     nameof( LicenseProductInfo.IsNotDemo ),
                     attributesV0 );

      XmlAttributes attributes = new XmlAttributes
                                 {
                                   XmlIgnore = true
                                 };
      attributes.XmlElements.Add( new XmlElementAttribute( nameof( LicenseSignatureVersion ) ) );
      overrides.Add( typeof( LicenseInfo ),
                     nameof( LicenseSignatureVersion ),
                     attributes );

      return GetOverridesForVersion1Serialization( overrides );
    }


    /// <summary>
    /// The last step of the chain, which hides only AdditionalApiUsers. When called directly for
    /// version 1, it creates the overrides object itself.
    /// </summary>
    XmlAttributeOverrides GetOverridesForVersion1Serialization( XmlAttributeOverrides? overrides = null )
    {
      overrides ??= new XmlAttributeOverrides();

      XmlAttributes attributesV1 = new XmlAttributes
                                   {
                                     XmlIgnore = true
                                   };
      attributesV1.XmlElements.Add( new XmlElementAttribute( nameof( LicenseProductInfo.AdditionalApiUsers ) ) );
      overrides.Add( typeof( LicenseProductInfo ),
                     nameof( LicenseProductInfo.AdditionalApiUsers ),
                     attributesV1 );

      return overrides;

    }


    public override string LogInfo()
    {
      StringBuilder packageString = new StringBuilder();
      packageString.AppendLine( nameof( LicenseInfo ) );
      packageString.AppendLine( $"{nameof( LicenseSignatureVersion )} = {LicenseSignatureVersion}; " );
      packageString.AppendLine( base.LogInfo() );
      // A null Products logs no product entries. Each product's block is preceded by a "-"
      // separator line.
      foreach( LicenseProductInfo lpi in Products ?? new List<LicenseProductInfo>() )
      {
        packageString.AppendLine( "-" );
        packageString.AppendLine( lpi.LogInfo() );
      }

      return packageString.ToString();
    }
  }
}
