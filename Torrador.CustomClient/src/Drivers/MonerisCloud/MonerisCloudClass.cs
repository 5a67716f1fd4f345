/*
 * Defines the base request type for XML serialization and extension methods that classify a
 * MonerisCloudResult. The XmlInclude attributes let XmlSerializer handle the listed derived
 * request types through a base-typed reference. The classifiers branch on ResponseType and read
 * only the receipt that type implies. HasCompleted, HasErrored and HasTimedout gate
 * IsTransactionApproved, which then parses the receipt's response code and accepts codes 0 to 49.
 * GetError builds a message from the same checks, and the remaining helpers convert receipt dates,
 * serialize objects to JSON and read enum descriptions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torrador.CustomClient.Drivers.MonerisCloud
{
	/// <summary>
	/// XmlSerializer only knows the derived types listed here; serializing an unlisted subclass
	/// through a base reference fails.
	/// </summary>
	[XmlInclude(typeof(MonerisCloudRequestPair))]
	[XmlInclude(typeof(MonerisCloudRequestPurchase))]
	public class MonerisCloudRequestBase
	{
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor.
		/// </summary>
		public MonerisCloudRequestBase()
		{

		}
	}

	public static class MonerisCloudResponseExtensions
	{
		/// <summary>
		/// Only a transaction receipt counts as completed; validation receipts, errors and
		/// exceptions do not.
		/// </summary>
		public static bool HasCompleted(this MonerisCloudResult result)
		{
			return result.ResponseType == MonerisCloudResponseType.TransactionReceipt;
		}

		/// <summary>
		/// For the two receipt types, the receipt's own Error flag decides. Otherwise only the
		/// Error and Exception response types count, so any other type returns false.
		/// </summary>
		public static bool HasErrored(this MonerisCloudResult result)
		{
			if(result.ResponseType == MonerisCloudResponseType.TransactionReceipt)
			{
				return result.TransactionReceipt.Error;
			}
			else if(result.ResponseType == MonerisCloudResponseType.ValidationReceipt)
			{
				return result.ValidationReceipt.Error;
			}

			return
				result.ResponseType == MonerisCloudResponseType.Error ||
				result.ResponseType == MonerisCloudResponseType.Exception;
		}

		/// <summary>
		/// An errored transaction receipt gives its error code followed by the enum description in
		/// parentheses. A transaction receipt without an error falls through to the response code
		/// lookup. Everything else, including a validation receipt without an error, yields Unknown
		/// error.
		/// </summary>
		public static string GetError(this MonerisCloudResult result)
		{
			if(HasErrored(result))
			{
				if(result.ResponseType == MonerisCloudResponseType.TransactionReceipt)
				{
					return string.Format("{0} ({1})",
						result.TransactionReceipt.ErrorCode.ToString(),
						GetDescription(result.TransactionReceipt.ErrorCodeEnum));
				}
				else if(result.ResponseType == MonerisCloudResponseType.ValidationReceipt)
				{
					return result.ValidationReceipt.Message;
				}
				else if(result.ResponseType == MonerisCloudResponseType.Error)
				{
					return result.Error;
				}
				else if(result.ResponseType == MonerisCloudResponseType.Exception)
				{
					return result.Error;
				}
			}

			if(result.ResponseType == MonerisCloudResponseType.TransactionReceipt)
			{
				int? responseCode = GetResponseCodeInt(result);
				if(responseCode != null)
				{
					return GetResponseCodeDescription(responseCode.Value);
				}
			}

			return "Unknown error";
		}

		/// <summary>
		/// A PinPadTimeout error code counts as a timeout even when the receipt's TimedOut flag is
		/// false. Result types other than the two receipts never time out.
		/// </summary>
		public static bool HasTimedout(this MonerisCloudResult result)
		{
			if(result.ResponseType == MonerisCloudResponseType.TransactionReceipt)
			{
				if(result.TransactionReceipt.Error)
				{
					if(result.TransactionReceipt.ErrorCodeEnum == Torrador.CustomClient.Drivers.MonerisCloud.MonerisCloudResponseTransactionErrorCode.PinPadTimeout)
					{
						return true;
					}
				}

				return result.TransactionReceipt.TimedOut;
			}
			else if(result.ResponseType == MonerisCloudResponseType.ValidationReceipt)
			{
				return result.ValidationReceipt.TimedOut;
			}

			return false;
		}

		/// <summary>
		/// Approval needs a completed transaction receipt that has neither errored nor timed out,
		/// plus a numeric response code from 0 to 49. A non-numeric code throws instead of
		/// returning false.
		/// </summary>
		public static bool IsTransactionApproved(this MonerisCloudResult result)
		{
			if(!HasTimedout(result) && !HasErrored(result) && HasCompleted(result))
			{
				int? responseCode = GetResponseCodeInt(result);
				if(responseCode != null)
				{
					return GetResponseCodeValid(responseCode.Value);
				}
				else
				{
					throw new Exception(string.Format("Invalid response code {0} received", result.TransactionReceipt.ResponseCode));
				}
			}

			return false;
		}

		/// <summary>
		/// Reads TransactionReceipt without checking ResponseType; the callers here only use it
		/// after confirming a transaction receipt.
		/// </summary>
		public static int? GetResponseCodeInt(MonerisCloudResult result)
		{
			int responseVal;
			
			// int.TryParse accepts surrounding whitespace and a leading sign, while an empty, null
			// or decimal code gives null.
			if(int.TryParse(result.TransactionReceipt.ResponseCode, out responseVal))
			{
				return responseVal;
			}
			else
			{
				return null;
			}
		}

		public static bool GetResponseCodeValid(int responseCode)
		{
			// The range is inclusive: 0 and 49 approve, while 50 or -1 do not.
			if (responseCode >= 0 && responseCode <= 49)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Codes missing from ResponseCodeDescriptions fall back to Unknown error, the same text
		/// GetError uses.
		/// </summary>
		public static string GetResponseCodeDescription(int responseCode)
		{
			if(MonerisCloudResponseTransactionResponseCode.ResponseCodeDescriptions.ContainsKey(responseCode))
			{
				return MonerisCloudResponseTransactionResponseCode.ResponseCodeDescriptions[responseCode];
			}
			else
			{
				return "Unknown error";
			}
		}

		/// <summary>
		/// True only for an errored transaction receipt whose error code is PinPadCancel.
		/// </summary>
		public static bool CancelKeyPressed(this MonerisCloudResult result)
		{
			if (result.ResponseType == MonerisCloudResponseType.TransactionReceipt)
			{
				if (result.TransactionReceipt.Error)
				{
					if (result.TransactionReceipt.ErrorCodeEnum == Torrador.CustomClient.Drivers.MonerisCloud.MonerisCloudResponseTransactionErrorCode.PinPadCancel)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A transaction receipt needs initialization when InitRequired is set or when it errored
		/// with ReinitializationRequired; other response types never do.
		/// </summary>
		public static bool RequiresInitialization(this MonerisCloudResult result)
		{
			if(result.ResponseType == MonerisCloudResponseType.TransactionReceipt)
			{
				if(result.TransactionReceipt.InitRequired)
				{
					return true;
				}
				else if(result.TransactionReceipt.Error)
				{
					MonerisCloudResponseTransactionErrorCode? errorCode = result.TransactionReceipt.ErrorCodeEnum;
					if(errorCode == MonerisCloudResponseTransactionErrorCode.ReinitializationRequired)
					{
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Returns null unless the result holds a transaction receipt.
		/// </summary>
		public static DateTime? GetTransDateTime(this MonerisCloudResult result)
		{
			DateTime? dateTime = null;

			if(result.ResponseType == MonerisCloudResponseType.TransactionReceipt)
			{
				dateTime = GetTransDateTime(result.TransactionReceipt);
			}

			return dateTime;
		}

		/// <summary>
		/// TransDate is split on dashes into year, month and day, with 2000 added to the year part.
		/// TransTime is split on colons and added to midnight, so 13:05:09 adds 13 hours, 5 minutes
		/// and 9 seconds. If either field is null or empty the result is null, and missing or
		/// non-numeric parts throw.
		/// </summary>
		public static DateTime? GetTransDateTime(this MonerisCloudResponseTransactionReceipt receipt)
		{
			DateTime? dateTime = null;

			if (!String.IsNullOrEmpty(receipt.TransDate) && !String.IsNullOrEmpty(receipt.TransTime))
			{
				string[] dateArray = receipt.TransDate.Split('-');
				string[] timeArray = receipt.TransTime.Split(':');

				dateTime = new DateTime(2000 + Convert.ToInt32(dateArray.GetValue(0)), Convert.ToInt32(dateArray.GetValue(1)), Convert.ToInt32(dateArray.GetValue(2)));
				dateTime = dateTime.Value.AddHours(Convert.ToInt32(timeArray.GetValue(0)));
				dateTime = dateTime.Value.AddMinutes(Convert.ToInt32(timeArray.GetValue(1)));
				dateTime = dateTime.Value.AddSeconds(Convert.ToInt32(timeArray.GetValue(2)));
			}

			return dateTime;
		}

		/// <summary>
		/// Writes JSON with enum values as camel-case strings instead of numbers and leaves out
		/// null properties.
		/// </summary>
		public static string SerializeObject(this object value)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(value, new Newtonsoft.Json.JsonSerializerSettings()
			{
				Converters = new List<Newtonsoft.Json.JsonConverter>() { new Newtonsoft.Json.Converters.StringEnumConverter() { CamelCaseText = true } },
				NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
			});
		}


		/// <summary>
		/// Looks up the enum field named by the value's ToString text and returns its
		/// DescriptionAttribute text. A value with no matching field, such as an undefined number,
		/// or a field with no attribute returns the ToString text.
		/// </summary>
		public static string GetDescription<T>(T source)
		{
			System.Reflection.FieldInfo fi = source.GetType().GetField(source.ToString());

			if (fi != null)
			{
				object[] attributes = (object[])fi.GetCustomAttributes(
				typeof(System.ComponentModel.DescriptionAttribute), false);
				if (attributes != null && attributes.Length > 0)
					return ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
				else
					return source.ToString();
			}

			return source.ToString();
		}
	}
}
