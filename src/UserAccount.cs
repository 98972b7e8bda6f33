/// <summary>
/// Holds one account's settings together with an RSA provider and two cached key byte arrays, and
/// converts all of it to and from XML. Changing DisplayName or Level clears both arrays. The
/// PublicKey and PrivateKey getters call KeyInitializer.Initialize with this account when their
/// field is null, and then return whatever the field holds. ToXmlString and FromXmlString only set
/// up a text writer or reader and hand it to WriteXmlContent or ReadXmlContent.
/// </summary>
internal class UserAccount
{
	private string _userName;

	private string _displayName;

	private int _level;

	private bool _isEnabled;

	private EncodingFormat _role;

	private bool _isActive;

	private System.Security.Cryptography.RSACryptoServiceProvider _rsaProvider;

	private byte[] _publicKey;

	private byte[] _privateKey;
	public string UserName
	{
		get
		{
			return _userName;
		}
		set
		{
			_userName = value;
		}
	}

	public string DisplayName
	{
		get
		{
			return _displayName;
		}
		set
		{
			int result;
			// Setting the same display name keeps the current provider and cached arrays. Only a
			// different value takes the branch below.
			if (value != _displayName)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			if (result == 0)
			{
				_displayName = value;
				// A new provider replaces the old one and both arrays are cleared, so the next key
				// read rebuilds them.
				_rsaProvider = CryptoHelpers.CreateRsaProvider();
				_publicKey = null;
				_privateKey = null;
			}
		}
	}

	public int Level
	{
		get
		{
			return _level;
		}
		set
		{
			// The inclusive bounds are checked before any state changes, so an out-of-range value
			// leaves the account untouched.
			if (value < IntConstants.GetValue(7) || value > IntConstants.GetValue(8))
			{
				throw new System.ArgumentOutOfRangeException(StringTable.GetString(21918), StringTable.GetString(21934));
			}
			// Unlike DisplayName, a new level clears the cached arrays but keeps the existing RSA
			// provider.
			if (value != _level)
			{
				_publicKey = null;
				_privateKey = null;
				_level = value;
			}
		}
	}

	public EncodingFormat Role
	{
		get
		{
			return _role;
		}
		set
		{
			_role = value;
		}
	}

	public bool IsEnabled
	{
		get
		{
			return _isEnabled;
		}
		set
		{
			_isEnabled = value;
		}
	}

	public bool IsActive
	{
		get
		{
			return _isActive;
		}
		set
		{
			_isActive = value;
		}
	}

	public int StatusCode
	{
		get
		{
			// The code is one of two constants and depends only on the active flag.
			if (!_isActive)
			{
				return IntConstants.GetValue(9);
			}
			return IntConstants.GetValue(10);
		}
	}

	internal System.Security.Cryptography.RSACryptoServiceProvider RsaProvider => _rsaProvider;

	internal byte[] PublicKey
	{
		get
		{
			// Lazy build: a null field triggers the initializer, which receives this whole
			// account.
			if (_publicKey == null)
			{
				KeyInitializer.Initialize(this);
			}
			return _publicKey;
		}
		set
		{
			_publicKey = value;
		}
	}

	internal byte[] PrivateKey
	{
		get
		{
			if (_privateKey == null)
			{
				KeyInitializer.Initialize(this);
			}
			return _privateKey;
		}
		set
		{
			_privateKey = value;
		}
	}

	public virtual void FromXmlString(string xml)
	{
		// The string is parsed as a fragment of the node type the constant selects. A null
		// XmlResolver stops external references from being fetched.
		System.Xml.XmlReader xmlReader = new System.Xml.XmlTextReader(xml, (System.Xml.XmlNodeType)IntConstants.GetValue(2), null) { XmlResolver = null };
		try
		{
			ReadXmlContent(xmlReader);
		}
		finally
		{
			// The reader is closed even when ReadXmlContent throws.
			xmlReader.Close();
		}
	}

	public virtual string ToXmlString(bool includePrivateData)
	{
		System.IO.StringWriter stringWriter = new System.IO.StringWriter();
		System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stringWriter);
		try
		{
			WriteXmlContent(writer, includePrivateData);
			return stringWriter.ToString();
		}
		finally
		{
			stringWriter.Close();
			writer.Close();
		}
	}

	public virtual void ReadXmlContent(System.Xml.XmlReader reader)
	{
		// Reads one wrapper element and then its children in any order. Each known child writes
		// its field directly, so the Level range check and the key clearing are bypassed. Absent
		// children keep current values, and an unknown child throws with its name in the message.
		reader.ReadStartElement();
		while (reader.IsStartElement())
		{
			string name = reader.Name;
			if (name == StringTable.GetString(21771))
			{
				_userName = reader.ReadElementString();
			}
			else if (name == StringTable.GetString(21815))
			{
				_displayName = reader.ReadElementString();
			}
			else if (name == StringTable.GetString(21791))
			{
				// RSA data is loaded into the existing provider; no new one is created.
				CryptoHelpers.ReadRsaXml(_rsaProvider, reader, StringTable.GetString(21791));
			}
			else if (name == StringTable.GetString(21831))
			{
				_publicKey = CryptoHelpers.ReadBase64Element(reader, StringTable.GetString(21831));
			}
			else if (name == StringTable.GetString(21863))
			{
				_privateKey = CryptoHelpers.ReadBase64Element(reader, StringTable.GetString(21863));
			}
			else if (name == StringTable.GetString(21795))
			{
				// Parse failures from here and the following cases propagate to the caller.
				_level = int.Parse(reader.ReadElementString(), System.Globalization.CultureInfo.InvariantCulture);
			}
			else if (name == StringTable.GetString(21872))
			{
				_isEnabled = bool.Parse(reader.ReadElementString());
			}
			else if (name == StringTable.GetString(21644))
			{
				_role = (EncodingFormat)System.Enum.Parse(typeof(EncodingFormat), reader.ReadElementString());
			}
			else if (name == StringTable.GetString(21663))
			{
				_isActive = bool.Parse(reader.ReadElementString());
			}
			else
			{
				string message = StringTable.GetString(21685);
				throw new System.InvalidOperationException(string.Format(message, reader.Name));
			}
		}
		reader.ReadEndElement();
	}

	public virtual void WriteXmlContent(System.Xml.XmlWriter writer, bool includePrivateData)
	{
		// Reading PublicKey and PrivateKey here may run the initializer. Level, the private key
		// and the enabled flag are written only for enabled accounts, a default Role is omitted,
		// and the active flag appears only when false.
		writer.WriteStartElement(StringTable.GetString(21576));
		writer.WriteElementString(StringTable.GetString(21603), UserName);
		if (includePrivateData)
		{
			writer.WriteElementString(StringTable.GetString(21623), DisplayName);
		}
		CryptoHelpers.WriteRsaXml(RsaProvider, writer, StringTable.GetString(21383), includePrivateData);
		writer.WriteElementString(StringTable.GetString(21387), System.Convert.ToBase64String(PublicKey));
		if (IsEnabled)
		{
			System.Xml.XmlWriter xmlWriter = writer;
			string localName = StringTable.GetString(21403);
			int num = Level;
			xmlWriter.WriteElementString(localName, num.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString(StringTable.GetString(21423), System.Convert.ToBase64String(PrivateKey));
			writer.WriteElementString(StringTable.GetString(21432), IsEnabled.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
		if (Role != default(EncodingFormat))
		{
			writer.WriteElementString(StringTable.GetString(21460), Role.ToString());
		}
		if (!IsActive)
		{
			writer.WriteElementString(StringTable.GetString(21465), IsActive.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
		writer.WriteEndElement();
	}

	public UserAccount()
	{
		// The level starts at the same lower bound that the Level setter enforces.
		_level = IntConstants.GetValue(7);
		_isActive = (IntConstants.GetValue(2) != 0);
		_rsaProvider = CryptoHelpers.CreateRsaProvider();
	}
}
