/*
 * Defines the XML message model that the communicators exchange. A Message carries a subject, a
 * device id, a GUID and named string parameters. Its static methods convert it to and from
 * XmlSerializer text rooted at <message>, with the XML declaration stripped so that several
 * messages can be concatenated in one stream. MessageSlice wraps a fragment of a long serialized
 * message under a shared GUID, and a final slice holding SliceEnd closes the sequence.
 * MessageSliceCache is a process-wide list that holds fragments until the end slice arrives.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torrador.Win.DeviceHandling.Comms
{
	[Serializable]
	[XmlRoot("message")]
	public class Message
	{
		private int m_DeviceId;
		private string m_Subject = "";
		private MessageParameterCollection m_MessageParameters = new MessageParameterCollection();
		/// <summary>
		/// Each new instance gets a fresh GUID. Deserialize replaces it with the transmitted value,
		/// so a round trip keeps the id.
		/// </summary>
		private Guid m_MsgId = Guid.NewGuid();
		private bool m_IsRetry;

		/// <summary>
		/// XmlSerializer requires a public parameterless constructor to create instances while
		/// deserializing.
		/// </summary>
		public Message()
		{
			m_DeviceId = -1;
			m_Subject = string.Empty;
			m_IsRetry = false;
		}

		public Message(int deviceId, string subject)
		{
			m_DeviceId = deviceId;
			m_Subject = subject;
			m_IsRetry = false;
		}

		[XmlAttribute("deviceid")]
		public int DeviceId
		{
			get { return m_DeviceId; }
			set { m_DeviceId = value; }
		}

		[XmlAttribute("subject")]
		public string Subject
		{
			get { return m_Subject; }
			set { m_Subject = value; }
		}

		[XmlElement("parameters")]
		public MessageParameterCollection MessageParameters
		{
			get { return m_MessageParameters; }
			set { m_MessageParameters = value; }
		}

		[XmlElement("msgid")]
		public Guid MsgId
		{
			get { return m_MsgId; }
			set { m_MsgId = value; }
		}

		[XmlElement("isretry")]
		public bool IsRetry
		{
			get { return m_IsRetry; }
			set { m_IsRetry = value; }
		}

		public static string Serialize(Message message)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Message));
			StringWriter stringwriter = new StringWriter();
			serializer.Serialize(stringwriter, message);
			
			string messagestream = stringwriter.ToString();
			// StringWriter output starts with a declaration labelled utf-16. Because "<?" sits at
			// index 0, the length IndexOf("?>")+2 spans exactly that declaration. Removing it
			// leaves text that begins at "<message".
			string declaration = messagestream.Substring(messagestream.IndexOf("<?"), messagestream.IndexOf("?>")+2);
			messagestream = messagestream.Replace(declaration, "");
			
			stringwriter = null;
			return messagestream;
		}

		/// <summary>
		/// XmlSerializer throws InvalidOperationException for malformed or foreign XML. The
		/// communicators' receive paths rely on that exception to report bad input.
		/// </summary>
		public static Message Deserialize(string message)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Message));
			StringReader stringreader = new StringReader(message);
			Message msg = (Message)serializer.Deserialize(stringreader);
			stringreader = null;
			return msg;
		}

		/// <summary>
		/// Example: TESTLINK with RESPONSESIZE=1024 gives "TESTLINK { RESPONSESIZE=1024, }", and a
		/// message without parameters gives "TESTLINK {}". Each value is cut to its first 100
		/// characters.
		/// </summary>
		public override string ToString()
		{
			string text = "";

			text += this.Subject;

			if (this.MessageParameters.Count > 0)
			{
				text += " { ";
				foreach (MessageParameter parameter in this.MessageParameters)
				{
					text += parameter.Name + "=";
					if (parameter.Value.Length > 100)
						text += parameter.Value.Substring(0, 100);
					else
						text += parameter.Value;
						
					text += ", ";
				}
				text += "}";
			}
			else
				text += " {}";

			return text;
		}


		/// <summary>
		/// Makes a deep copy by a serialize/deserialize round trip. MsgId and IsRetry are
		/// preserved.
		/// </summary>
		public static Message Copy(Message msg)
		{
			string s = Serialize(msg);
			return Deserialize(s);
		}
	}

	[Serializable]
	public class MessageCollection : System.Collections.ObjectModel.Collection<Message>
	{
		public MessageCollection()
			: base()
		{ }

		public static MessageCollection Deserialize(string message)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(MessageCollection));
			StringReader stringreader = new StringReader(message);
			MessageCollection msgs = (MessageCollection)serializer.Deserialize(stringreader);
			stringreader = null;
			return msgs;
		}
	}

	[Serializable]
	public class MessageParameterCollection : System.Collections.ObjectModel.Collection<MessageParameter>
	{
		
		public MessageParameterCollection()
			: base()
		{ }

		/// <summary>
		/// Read-only lookup using a case-sensitive name comparison. It returns the first parameter
		/// with that name, or null when none matches. New parameters are added with Add.
		/// </summary>
		public MessageParameter this[string parametername]
		{
			get
			{
				int index = GetIndex(parametername);
				if (index == -1)
					return null;
				else
					return this.Items[index];
			}
		}

		private int GetIndex(string parametername)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this.Items[i].Name == parametername)
				{
					return i;
				}
			}
			return -1;
		}
		
	}

	[Serializable]
	public class MessageParameter
	{
		private string m_Name = "";
		private string m_Value = "";

		public MessageParameter() { }
		public MessageParameter(string name, string value)
		{
			m_Name = name;
			m_Value = value;
		}

		[XmlAttribute("name")]
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		[XmlAttribute("value")]
		public string Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}
	}

	[Serializable]
	[XmlRoot("slice")]
	public class MessageSlice
	{
		/// <summary>
		/// Placed in front of each serialized slice by the sender. Receivers test incoming text for
		/// it to tell slices from whole messages.
		/// </summary>
		public const string SlicePrefix = "PFIX+#@?=P";
		public const string SliceEnd = "SLICE_END";

		private string _message;
		private Guid _messageId;

		#region Constructors
		public MessageSlice()
		{ }
		public MessageSlice(Guid gId, string strMessage)
		{
			_message = strMessage;
			_messageId = gId;
		}
		#endregion

		#region Properties
		/// <summary>
		/// True only when the slice text equals SliceEnd exactly.
		/// </summary>
		public bool IsEndOfMessage
		{
			get
			{
				if (_message.Equals(SliceEnd))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		[XmlAttribute("msg")]
		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		[XmlAttribute("id")]
		public Guid Id
		{
			get { return _messageId; }
			set { _messageId = value; }
		}
		#endregion

		#region Serialize/Deserialize
		public static string Serialize(MessageSlice slice)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(MessageSlice));
			StringWriter stringwriter = new StringWriter();
			serializer.Serialize(stringwriter, slice);

			string messagestream = stringwriter.ToString();
			// Strips the XML declaration the same way Message.Serialize does.
			string declaration = messagestream.Substring(messagestream.IndexOf("<?"), messagestream.IndexOf("?>") + 2);
			messagestream = messagestream.Replace(declaration, string.Empty);

			stringwriter = null;
			return messagestream;
		}

		public static MessageSlice Deserialize(string slice)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(MessageSlice));
			StringReader stringreader = new StringReader(slice);

			try
			{
				MessageSlice msgSlice = (MessageSlice)serializer.Deserialize(stringreader);
				stringreader = null;
				serializer = null;
				return msgSlice;
			}
			catch (Exception)
			{
				// Rethrows unchanged, preserving the original stack trace.
				throw;
			}
		}
		#endregion

	}

	/// <summary>
	/// The single instance lives in a nested class's static field, so the runtime creates it once
	/// during that type's initialization. The list itself has no locking, and the VCCOM receiver
	/// locks around its own use of it.
	/// </summary>
	public sealed class MessageSliceCache
	{
		#region Singleton implementation
		public List<MessageSlice> _slices = new List<MessageSlice>();
		private MessageSliceCache() { }
		
		public static MessageSliceCache Instance
		{
			get
			{
				return Nested.instance;
			}
		}
		private class Nested
		{
			internal static readonly MessageSliceCache instance = new MessageSliceCache();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns the live list, so callers add and remove slices directly.
		/// </summary>
		public List<MessageSlice> Slices
		{
			get { return _slices; }
		}
		#endregion

	}

}
