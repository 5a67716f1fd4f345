/*
 * Renders a DayClose request as terminal XML with TranId as an attribute; Conditional becomes
 * CloseOption 1, and otherwise 0.
 */
using System;

namespace Torrador.CustomClient.Drivers
{    
    public class NoireClientDayCloseRequest
    {
            public string TranId { get; set; }
            public bool Conditional { get; set; }

            public static string ToXml(NoireClientDayCloseRequest request)
            {
                return string.Format("<Request Type=\"{0}\" TranId=\"{1}\" Version=\"1.0\"><CloseOption>{2}</CloseOption>" 
                    + "</Request>", "DayClose", request.TranId, request.Conditional?"1":"0");                
            }
    }
}
