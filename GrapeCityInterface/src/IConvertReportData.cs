/*
 * Contract for turning a data object into a string, given a time zone.
 */
using System;

namespace GrapeCityInterface
{
    public interface IConvertReportData
    {
        string ConvertReportData(object data, TimeZoneInfo timeZone);
    }
}
