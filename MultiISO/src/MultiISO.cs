using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;

namespace MultiISO
{
	#region Enumerations
	public enum TagType //command set
	{
		TT_ISO14443A,
		TT_ISO14443B,
		TT_ISO15693,
		TT_SRX,
		TT_PICOPASS,
		TT_FELICA,
		TT_ALL
	}
	public enum GPIO //command set
	{
		GPIO0 = 0,
		GPIO1 = 1,
		GPIO2 = 2,
		GPIO3 = 3
	}

	public enum LogicalState : int
	{
		LOW = 0,
		HIGH = 1,
	}

	public enum ReaderType
	{
		RT_Unknown,
		RT_mifare,
		RT_MultiISO,
		RT_MifareNFC,
		SMART13_56
	}
	public enum ConfigRegister //command set
	{
		CR_RESET_OFF_TIME,
		CR_RESET_RECOVERY_TIME,
		CR_AFI
	}
	public enum ConfigFlag // command set
	{
		CF_MULTITAG,
		CF_NEW_SERIAL_MODE,
		CF_EXTEND_ID,
		CF_NOISY_ENVIRONMENT,
		CF_RRT_MULTIPLIER,
		CF_REQA_EXT_ID,
		CF_TAGINFO,
		FLAG_IS_DF_IC_TYPE_USED,
		FLAG_ISO_14443_B_AFI_USED,
		FLAG_PROTECTION_BYTE_USED
	}
	public enum MifareKeyType // command set
	{
		MIFARE_CLASSIC_KEYA,
		MIFARE_CLASSIC_KEYB,
		MIFARE_CLASSIC_TRANSPORTKEY_AA,
		MIFARE_CLASSIC_TRANSPORTKEY_BB,
		MIFARE_CLASSIC_TRANSPORTKEY_FF,
		MIFARE_ULC,
		MIFARE_ULC_TRANSPORTKEY
	}
	#endregion

	#region TransponderMap
	public class TransponderMap
	{
		public TransponderMap()
		{
			Reset();
		}

		public void Reset()
		{
			ISO14443A	= false;
			ISO14443B	= false;
			ISO15693	= false;
			SRX			= false;
			picopass	= false;
			FeliCa		= false;
		}

		public bool ISO14443A;
		public bool ISO14443B;
		public bool ISO15693;
		public bool SRX;
		public bool picopass;
		public bool FeliCa;
	}
	#endregion

	#region ReaderModule
	public class ReaderModule
	{
		public ReaderType	Module;
		public byte			FirmwareVersionMajor;
		public byte			FirmwareVersionMinor;
		public byte[]		DeviceID = new byte[5];
	}
	#endregion

	#region ProtocolConfigurationMap
	public class ProtocolConfigurationMap
	{
		public ProtocolConfigurationMap()
		{
			Reset();
		}

		/// <summary>
		/// Reset all flags and values.
		/// </summary>
		public void Reset()
		{
			ExtID					= false;
			NewSerialMode			= false;
			MultiTag				= false;
			AutoStart				= false;
			DisableStartupMessage	= false;
			NoisyEnvironment		= false;
			ReqAExtID				= false;
			TagInfo					= false;
			BinaryProtocol			= false;
			BinaryTimeout			= false;
			ResetRecoveryTimeMultiplier = 0;
		}

		public bool ExtID;
		public bool NewSerialMode;
		public bool MultiTag;
		public bool AutoStart;
		public bool DisableStartupMessage;
		public bool NoisyEnvironment;
		public bool ReqAExtID;
		public bool TagInfo;
		public bool BinaryProtocol;
		public bool BinaryTimeout;
		public int  ResetRecoveryTimeMultiplier;
	}
	#endregion

	#region Log
	/// <summary>
	/// Useful for logging communications.
	/// </summary>
	public class Log
    {
		/// <summary>
		/// Constructor.
		/// If Maxitems == 0 then MaxItems will be 'unlimited'
		/// </summary>
		/// <param name="lb"></param>
		/// <param name="MaxItems"></param>
		public Log(ListBox lb, int MaxItems)
		{
			LogBox	= lb;
			mi		= MaxItems;
		}
	
		/// <summary>
		/// Add a line of text to the Log.
		/// </summary>
		/// <param name="str">The text you want to add to the log</param>
		public void AddLine(string str)
		{
			DateTime dt;

			//	If the Log buffer gets to big, clear it.
			if (mi > 0)
				if (this.LogBox.Items.Count >= mi)
					this.LogBox.Items.Clear();

			dt = DateTime.Now;
			LogBox.Items.Add(dt.ToLongTimeString() + "." + dt.Millisecond.ToString("D3") + " " + str);
			// The newest line is selected so the ListBox scrolls to it.
			LogBox.SelectedIndex = LogBox.Items.Count - 1;
		}

		private ListBox LogBox;
		private int mi;
	}
	#endregion

	#region CommandSet Class
	/// <summary>
	/// This class defines the commands supported, either through USB or RS232. 
	/// The commands itself are build up from a minimum of 1 character.
	/// </summary>
	public class CommandSet
	{
		//	Some private variables.
		private string BufferTX;
		private string BufferRX;
		private SerialPort Comm;
		private bool DoLog = false;
		private Log myLog;

		//	Constructors.
		public CommandSet()
		{
		}

		//	Default constructor, without logging.
		public CommandSet(string CommPort, int BaudRate)
		{
			Comm				= new SerialPort(CommPort, BaudRate, Parity.None, 8, StopBits.One);
			// Without logging, reads time out after 500 ms. The logging constructor allows 1000
			// ms.
			Comm.ReadTimeout	= 500;
			Comm.WriteTimeout	= 500;
			// Replies are read with ReadLine, so each answer must end in CR LF.
			Comm.NewLine		= "\r\n";
		}

		//	Constructor with logging.
		public CommandSet(string CommPort, int BaudRate, ListBox LogBox, int MaxLogItems)
		{
			Comm				= new SerialPort(CommPort, BaudRate, Parity.None, 8, StopBits.One);
			Comm.ReadTimeout	= 1000;
			Comm.WriteTimeout	= 500;
			Comm.NewLine		= "\r\n";

			myLog				= new Log(LogBox, MaxLogItems);
			DoLog				= true;
		}

		/// <summary>
		/// Connect to a specified COM-port
		/// </summary>
		/// <returns></returns>
		public bool Connect()
		{
			try
			{
				Comm.Open();
				
				return true;
			}
			catch
			{
				// Any failure to open is reported as this exception, so this method never returns
				// false.
				throw new ApplicationException("Error opening COM-Port!");
			}
		}

		/// <summary>
		/// Connect using the given COM-Port object.
		/// </summary>
		/// <param name="Port"></param>
		/// <returns></returns>
		public bool Connect(SerialPort Port)
		{
			// The given port replaces the current one, and its own timeout and NewLine settings
			// are used.
			Comm = Port;

			return Connect();
		}

		/// <summary>
		/// Check if you are connected to the COM-port
		/// </summary>
		/// <returns></returns>
		public bool IsConnected()
		{
			return Comm.IsOpen;
		}

		/// <summary>
		/// Disconnect from the specified COM-port.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				// Errors while closing are swallowed.
				Comm.Close();
			}
			catch
			{
			}
		}
		#region Core Diagnostics functions
		/// <summary>
		/// It sends BufferTX to the reader, and listens to what the reader returns.
		/// Doing so, the log is built up for diagnostic purposes.
		/// </summary>
		public void DoTXRX()
		{
			//	Send BufferTX to the reader.
			try
			{
				// Stale input is discarded first, so ReadLine returns the answer to this command
				// only.
				Comm.DiscardInBuffer();

				Comm.Write(BufferTX);
				if (DoLog)
					this.myLog.AddLine("TX: " + this.BufferTX);

				//	Then read what the reader has to say.
				this.BufferRX = this.Comm.ReadLine();
				if (DoLog)
					this.myLog.AddLine("RX: " + this.BufferRX);
			}
			catch
			{
				// Timeouts and port errors all surface as this one exception, and the original
				// exception is not kept.
				throw new ApplicationException("Communication error!");
			}
		}

		/// <summary>
		/// This function sends a break char to the module. 
		/// </summary>
		public void Break()
		{
			this.BufferTX = ".";
			Comm.Write(this.BufferTX);
			if (DoLog)
				this.myLog.AddLine("TX: " + this.BufferTX);
			// The wait gives the module time to answer the break, and that output is then thrown
			// away.
			Thread.Sleep(500);
			Comm.DiscardInBuffer();
		}

		/// <summary>
		/// This function sends a 'x' to the reader.
		/// This character will initiate a software reset.
		/// </summary>
		public void SoftReset()
		{
			// No reply is read. The module's restart output stays in the input buffer until the
			// next DoTXRX discards it.
			BufferTX = "x";

			try
			{
				Comm.DiscardInBuffer();

				Comm.Write(BufferTX);
				if (DoLog)
					myLog.AddLine("TX: " + BufferTX);
			}
			catch
			{
				throw new ApplicationException("Communication error!");
			}
		}
		#endregion

		/// <summary>
		/// This function returns the firmware version number.
		/// </summary>
		/// <returns></returns>
		public ReaderModule GetFirmwareVersion()
		{
			ReaderModule InfoBlock = new ReaderModule();
			string [] InfoArray, VersionArray;

			BufferTX = "v";
			DoTXRX();

			//	The reader will return what type of module and what firmwareversion number
			InfoArray = BufferRX.Split(' ');

			// The first word of the reply names the module type, and the second word must be
			// "major.minor". A reply with fewer words or a non-numeric version throws.
			if (InfoArray[0] == "MultiISO")
				InfoBlock.Module = ReaderType.RT_MultiISO;
			else if (InfoArray[0] == "Mifare")
				InfoBlock.Module = ReaderType.RT_mifare;
			else if (InfoArray[0] == "MifareNFC")
				InfoBlock.Module = ReaderType.RT_MifareNFC;
			else if (InfoArray[0] == "Smart13.56")
				InfoBlock.Module = ReaderType.SMART13_56;
			else
				InfoBlock.Module = ReaderType.RT_Unknown;

			VersionArray = InfoArray[1].Split('.');
			InfoBlock.FirmwareVersionMajor = Convert.ToByte(VersionArray[0]);
			InfoBlock.FirmwareVersionMinor = Convert.ToByte(VersionArray[1]);

			return InfoBlock;
		}

		/// <summary>
		/// Read a byte from the reader's EEPROM, at the specified address.
		/// </summary>
		/// <param name="Addr"></param>
		/// <returns></returns>
		public byte ReadEEPROM(byte Addr, ReaderType rt)
		{
			// MultiISO and MifareNFC use the "p" form of the EEPROM commands. Any other type uses
			// the "e" form, which includes RT_Unknown.
			if ((rt == ReaderType.RT_MultiISO) || (rt == ReaderType.RT_MifareNFC))	//i.e. V2 readers
				BufferTX = "rp";	//	EEPROM dump P-code
			else
				BufferTX = "re";	//	EEPROM dump E-code
			BufferTX += Addr.ToString("X2");
			DoTXRX();
			
			// The reply must be plain hex. A status letter that is not a hex digit makes
			// Convert.ToByte throw.
			return Convert.ToByte(BufferRX, 16);
		}

		/// <summary>
		/// Write a byte to the reader's EEPROM, at the specified address.
		/// </summary>
		/// <param name="Addr"></param>
		/// <param name="Data"></param>
		/// <returns></returns>
		public bool WriteEEPROM(byte Addr, byte Data, ReaderType rt)
		{
			if ((rt == ReaderType.RT_MultiISO) || (rt == ReaderType.RT_MifareNFC))	//i.e. V2 readers
				BufferTX = "wp";
			else
				BufferTX = "we";
			BufferTX += Addr.ToString("X2");
			BufferTX += Data.ToString("X2");
			DoTXRX();

			// A write is confirmed only if the reader echoes the written byte as two hex digits.
			return this.BufferRX == Data.ToString("X2");
		}

		/// <summary>
		/// Get the unique Device ID from the MultiISO reader.
		/// </summary>
		/// <returns></returns>
		public byte [] GetDeviceID(ReaderType rt)
		{
			// Only MultiISO exposes the ID here, as the first five EEPROM bytes. Any other type
			// gets null.
			if (rt == ReaderType.RT_MultiISO)
			{
				byte[] b = new byte[5];

				for (byte c = 0; c < 5; c++)
					b[c] = ReadEEPROM(c, rt);
			
				return b;
			}
			else
				return null;
		}

		/// <summary>
		/// Get the Station ID, or the RS485 address if you like.
		/// </summary>
		/// <returns></returns>
		public byte GetStationID()
		{
			BufferTX = "g";
			DoTXRX();

			return Convert.ToByte(BufferRX, 16);
		}

		/// <summary>
		/// Read the set baudrate from the reader's EEPROM.
		/// And translate this to a real baudrate number
		/// </summary>
		/// <returns></returns>
		public int GetReaderBaudRate(ReaderType rt)
		{
			byte b;

			// The baud-rate code is stored at address 12 on these readers and at address 6 on the
			// others.
			if ((rt == ReaderType.RT_MultiISO) || (rt == ReaderType.RT_MifareNFC))	//i.e. V2 readers
				b = 12;
			else
				b = 6;

			switch(this.ReadEEPROM(b, rt))
			{
				case 0x01:
					return 19200;
				case 0x02:
					return 38400;
				case 0x03:
					return 57600;
				case 0x04:
					return 115200;
				// Code 0 and any unknown code are both reported as 9600.
				default:
					return 9600;
			}
		}

		/// <summary>
		/// Returns a class containing information about the supported transponder protocols.
		/// </summary>
		/// <returns></returns>
		public TransponderMap GetSupportedTransponders(ReaderType rt)
		{
			TransponderMap TM = new TransponderMap();
			byte b;

			// The protocol bits come from addresses 14 and 254 on MultiISO, and from 14 and 240 on
			// MifareNFC. The two bit layouts differ.
			if (rt == ReaderType.RT_MultiISO)
			{
				b = this.ReadEEPROM(14, rt);
				if ((b & 0x01) > 0)
					TM.ISO14443A = true;
				if ((b & 0x02) > 0)
					TM.ISO14443B = true;
				if ((b & 0x04) > 0)
					TM.SRX = true;
				if ((b & 0x10) > 0)
					TM.ISO15693 = true;

				b = this.ReadEEPROM(254, rt);
				if ((b & 0x01) > 0)
					TM.picopass = true;
			}
			else
			{
				if (rt == ReaderType.RT_MifareNFC)
				{
					b = this.ReadEEPROM(14, rt);
					if ((b & 0x01) > 0)
						TM.ISO14443A = true;
					if ((b & 0x02) > 0)
						TM.ISO14443B = true;
					if ((b & 0x04) > 0)
						TM.SRX = true;

					b = this.ReadEEPROM(240, rt);
					if ((b & 0x01) > 0)
						TM.picopass = true;
					if ((b & 0x02) > 0)
						TM.FeliCa = true;
				}
				else		//i.e. original RT_mifare
					TM.ISO14443A = true;
			}

			return TM;
		}
		/// <summary>
		/// Returns a class with data about the Protocol Configuration Map.
		/// </summary>
		/// <returns></returns>
		public ProtocolConfigurationMap GetProtocolConfiguration(ReaderType rt)
		{
			byte b;
			ProtocolConfigurationMap PCM = new ProtocolConfigurationMap();

			if ((rt == ReaderType.RT_MultiISO) || (rt == ReaderType.RT_MifareNFC))	//i.e. V2 readers
			{
				b = this.ReadEEPROM(11, rt);
				if ((b & 0x01) > 0)	
					PCM.AutoStart = true;
				if ((b & 0x04) > 0)	
					PCM.MultiTag = true;
				if ((b & 0x08) > 0)	
					PCM.NewSerialMode = true;
				if ((b & 0x80) > 0)	
					PCM.ExtID = true;
			
				b = this.ReadEEPROM(19, rt);
				if ((b & 0x02) > 0)	
					PCM.DisableStartupMessage = true;
				if ((b & 0x08) > 0)	
					PCM.NoisyEnvironment = true;

				// Bits 4–5 of address 19 hold the multiplier. For example, 0x2A >> 4 = 0x02, and
				// 0x02 & 3 gives 2, so the range is 0–3.
				b = (byte)(b >> 4);
				PCM.ResetRecoveryTimeMultiplier = b & 0x03;
	
				b = this.ReadEEPROM(27, rt);
				if ((b & 0x40) > 0)	
					PCM.ReqAExtID = true;
				if ((b & 0x80) > 0)	
					PCM.TagInfo = true;
			}
			else
			{
				// Older readers keep all these flags in one byte at address 5, with a different
				// bit layout.
				b = this.ReadEEPROM(5, rt);
				if ((b & 0x01) > 0)	
					PCM.AutoStart = true;
				if ((b & 0x02) > 0)	
					PCM.BinaryProtocol = true;
				if ((b & 0x04) > 0)	
					PCM.ExtID = true;
				if ((b & 0x08) > 0)	
					PCM.BinaryTimeout = true;
				if ((b & 0x10) > 0)	
					PCM.MultiTag = true;
			}

			return PCM;
		}

		/// <summary>
		/// Set the transponder protocol.
		/// Note: This function will overwrite any changes you made by doing a IncludeTagType or ExcludeTagType, 
		/// and vica versa.
		/// </summary>
		/// <param name="tt"></param>
		/// <returns></returns>
		public bool SetTagType(TagType tt)
		{
			switch(tt)
			{
				case TagType.TT_ISO14443A:
					this.BufferTX = "oa";
					break;
				case TagType.TT_ISO14443B:
					this.BufferTX = "ob";
					break;
				case TagType.TT_FELICA:
					this.BufferTX = "oj";
					break;
				case TagType.TT_ISO15693:
					this.BufferTX = "ov";
					break;
				case TagType.TT_PICOPASS:
					this.BufferTX = "op";
					break;
				case TagType.TT_SRX:
					this.BufferTX = "os";
					break;
				case TagType.TT_ALL:
					this.BufferTX = "ot";
					break;
			}
			DoTXRX();
			// The reader echoes the command in upper case when it accepts it, so "oa" is confirmed
			// by "OA". A TagType with no case leaves BufferTX as the previous command, and that
			// command is sent again.
			return this.BufferRX == this.BufferTX.ToUpper();
		}

		/// <summary>
		/// Used by IncludeTagType() and ExcludeTagType(). 
		/// </summary>
		/// <param name="tt"></param>
		/// <param name="IncExc"></param>
		/// <returns></returns>
		private bool IncExc_TagType(TagType tt, bool IncExc)
		{
			if (IncExc)
				this.BufferTX = "o+";
			else
				this.BufferTX = "o-";

			switch(tt)
			{
				case TagType.TT_ISO14443A:
					this.BufferTX += "a";
					break;
				case TagType.TT_ISO14443B:
					this.BufferTX += "b";
					break;
				case TagType.TT_FELICA:
					this.BufferTX += "j";
					break;
				case TagType.TT_ISO15693:
					this.BufferTX += "v";
					break;
				case TagType.TT_PICOPASS:
					this.BufferTX += "p";
					break;
				case TagType.TT_SRX:
					this.BufferTX += "s";
					break;

			}
			DoTXRX();
			// Success is the upper-case echo, so "o+a" is confirmed by "O+A". TT_ALL has no case
			// here, so only "o+" or "o-" is sent.
			return this.BufferRX == this.BufferTX.ToUpper();
		}

		/// <summary>
		/// Add a transponder protocol to consider in the next 'Request' communication.	
		/// Note: This function must not be used at the same time as ExcludeTagType().
		/// </summary>
		/// <param name="tt"></param>
		/// <returns></returns>
		public bool IncludeTagType(TagType tt)
		{
			return this.IncExc_TagType(tt, true);
		}

		/// <summary>
		/// Remove a transponder protocol to consider in the next 'Request' communication.	
		/// Note: This function must not be used at the same time as IncludeTagType().
		/// </summary>
		/// <param name="tt"></param>
		/// <returns></returns>
		public bool ExcludeTagType(TagType tt)
		{
			return this.IncExc_TagType(tt, false);
		}

		/// <summary>
		/// Sets a configuration bit represented by 'ConfigFlag'.
		/// </summary>
		/// <param name="cf"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public bool SetConfigurationFlag(ConfigFlag cf, bool state)
		{
			switch(cf)
			{
				case ConfigFlag.CF_MULTITAG:
					this.BufferTX = "of00";
					break;
				case ConfigFlag.CF_NEW_SERIAL_MODE:
					this.BufferTX = "of01";
					break;
				case ConfigFlag.CF_EXTEND_ID:
					this.BufferTX = "of05";
					break;
				case ConfigFlag.CF_NOISY_ENVIRONMENT:
					this.BufferTX = "of07";
					break;
				case ConfigFlag.CF_RRT_MULTIPLIER:
					this.BufferTX = "of08";
					break;
				case ConfigFlag.CF_REQA_EXT_ID:
					this.BufferTX = "of11";
					break;
				case ConfigFlag.CF_TAGINFO:
					this.BufferTX = "of12";
					break;
				case ConfigFlag.FLAG_IS_DF_IC_TYPE_USED:
					this.BufferTX = "of13";
					break;
				case ConfigFlag.FLAG_ISO_14443_B_AFI_USED:
					this.BufferTX = "of14";
					break;
				case ConfigFlag.FLAG_PROTECTION_BYTE_USED:
					this.BufferTX = "of15";
					break;
			}

			if (state)
				this.BufferTX += "01";
			else
				this.BufferTX += "00";

			DoTXRX();
			// The reader answers with the value bytes only. "of0501" is confirmed by "01", the
			// part after the four command characters.
			return this.BufferRX == this.BufferTX.Substring(4);
		}

		/// <summary>
		/// This function allows you to set certain values that are common to multiple transponder protocols.
		/// </summary>
		/// <param name="cr"></param>
		/// <param name="Data"></param>
		/// <returns></returns>
		public bool SetConfigurationRegister(ConfigRegister cr, byte Data)
		{
			switch(cr)
			{
				case ConfigRegister.CR_AFI:
					this.BufferTX = "og08";
					break;
				case ConfigRegister.CR_RESET_OFF_TIME:
					this.BufferTX = "og03";
					break;
				case ConfigRegister.CR_RESET_RECOVERY_TIME:
					this.BufferTX = "og04";
					break;
			}
			this.BufferTX += Data.ToString("X2");

			DoTXRX();
			// The reader echoes only the data byte, so writing 0x1F to the AFI register sends
			// "og081F" and expects "1F".
			return this.BufferRX == Data.ToString("X2");
		}

		/// <summary>
		/// Make the MultiISO reader beep. 
		/// Additionally, the return value can be used to show the value of the LEDs on the module.
		/// Be sure the reader has not recently beeped, 
		/// since Beep will return the state of the LEDs *before* entering beep state.
		/// </summary>
		/// <returns></returns>
		public byte Beep()
		{
			BufferTX = "b";
			DoTXRX();

			// The reply is a hex byte giving the LED state as it was before the beep.
			return Convert.ToByte(BufferRX, 16);
		}

		/// <summary>
		/// Get UID from the Transponder, with anti-collision.
		/// If no transponder is detected, return a null byte array.
		/// </summary>
		/// <returns></returns>
		public byte [] Select()
		{
			this.BufferTX = "s";
			DoTXRX();

			// "N" means no tag was found. Any other reply is decoded as the UID in hex.
			if (this.BufferRX == "N")
				return null;
			else
				return HexStrToByteArr(this.BufferRX);
		}

		/// <summary>
		/// Used by MifareLogin().
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		private bool Login(string args)
		{
			this.BufferTX = "l" + args;
			DoTXRX();
			// The reader answers "L" on a successful login. Any other reply, such as a failure
			// code, counts as false.
			return this.BufferRX == "L";
		}

		/// <summary>
		/// Do a login to a specific Mifare securityblock in the transponder's memory.
		/// This function handles the standard transport keys AA, BB and FF, or the MIFARE Ultralight C transport key.
		/// </summary>
		/// <param name="Sector"></param>
		/// <param name="KeyType"></param>
		/// <returns></returns>
		public bool MifareLogin(byte Sector, MifareKeyType KeyType)
		{
			string args;

			args = Sector.ToString("X2");

			switch(KeyType)
			{
				case MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_AA:
					// The transport key forms end in a carriage return. The EEPROM key form sends
					// no terminator.
					args += "AA" + '\r';
					break;
				case MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_BB:
					args += "BB" + '\r';
					break;
				case MifareKeyType.MIFARE_ULC_TRANSPORTKEY:
					args += "CC" + '\r';
					break;
				case MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_FF:
					args += "FF" + '\r';
					break;
				default:
					return false;
			}

			return Login(args);
		}

		/// <summary>
		/// This function accepts a key that is programmed in one of the EEPROM key locations in the MultiISO reader.
		/// The command is limited to Classic keyA's and keyB's, or Ultralight C keys.
		/// </summary>
		/// <param name="Sector"></param>
		/// <param name="KeyType">The type of key you want to use. This function only works for Classic keyA, keyB, or for MIFARE Ultralight C.</param>
		/// <param name="EEPROMKeyNumber">The number of the EEPROM location where the key is stored.</param>
		/// <returns></returns>
		public bool MifareLogin(byte Sector, MifareKeyType KeyType, byte EEPROMKeyNumber)
		{
			string args = Sector.ToString("X2");

			//	Sanity checks
			if ((KeyType == MifareKeyType.MIFARE_CLASSIC_KEYA || KeyType == MifareKeyType.MIFARE_CLASSIC_KEYB) && EEPROMKeyNumber >= 32)
				return false;
			if (KeyType == MifareKeyType.MIFARE_ULC && EEPROMKeyNumber >= 16)
				return false;

			switch(KeyType)
			{
				case MifareKeyType.MIFARE_CLASSIC_KEYA:
					// Key slots are mapped to EEPROM key numbers: key A slots 0–31 become 16–47,
					// key B slots 0–31 become 48–79, and Ultralight C slots 0–15 become 80–95. For
					// example, key B slot 2 is sent as "32". The range checks above keep these
					// bands from overlapping.
					args += (EEPROMKeyNumber + 16).ToString("X2");
					break;
				case MifareKeyType.MIFARE_CLASSIC_KEYB:
					args += (EEPROMKeyNumber + 48).ToString("X2");
					break;
				case MifareKeyType.MIFARE_ULC:
					args += (EEPROMKeyNumber + 80).ToString("X2");
					break;
				default:
					return false;
			}

			return Login(args);
		}

		/// <summary>
		/// Use this function to try another MIFARE Key with a byte array containing the Key bytes.
		/// </summary>
		/// <param name="Sector"></param>
		/// <param name="KeyType"></param>
		/// <param name="Key"></param>
		/// <returns></returns>
		public bool MifareLogin(byte Sector, MifareKeyType KeyType, byte [] Key)
		{
			string args = Sector.ToString("X2");

			//	Sanity checks
			if ((Key.GetLength(0) < 6 && (KeyType == MifareKeyType.MIFARE_CLASSIC_KEYA || KeyType == MifareKeyType.MIFARE_CLASSIC_KEYB)))
				return false;
			if (Key.GetLength(0) < 16 && KeyType == MifareKeyType.MIFARE_ULC)
				return false;

			switch(KeyType)
			{
				case MifareKeyType.MIFARE_CLASSIC_KEYA:
					args += "AA" + ByteArrToHexStr(Key);
					break;
				case MifareKeyType.MIFARE_CLASSIC_KEYB:
					args += "BB" + ByteArrToHexStr(Key);
					break;
				case MifareKeyType.MIFARE_ULC:
					args += "CC" + ByteArrToHexStr(Key);
					break;
				default:
					return false;
			}

			return Login(args);
		}

		/// <summary>
		/// Use this function when you want to read a data block from a transponder.
		/// If you are reading from a Mifare Classic based transponder, and you did not login to that specific block before, you will be reading trash. 
		/// See MifareLogin for more info.
		/// </summary>
		/// <param name="Block"></param>
		/// <returns></returns>
		public byte [] ReadDataBlock(int Block)
		{
			// Blocks below 64 use the short "r" command with two hex digits. Higher blocks use
			// "rb", so block 200 is sent as "rbC8". Above 255 the block number takes three or more
			// digits.
			if (Block < 64)
				this.BufferTX = "r" + Block.ToString("X2");
			else
				this.BufferTX = "rb" + Block.ToString("X2");
			this.DoTXRX();

			// A one-character reply is taken as a status code rather than data, and null is
			// returned. Longer replies are decoded as hex.
			if (this.BufferRX.Length == 1)
				return null;
			else
				return HexStrToByteArr(this.BufferRX);
		}


		/// <summary>
		/// WriteDataBlock will write the data in Value to the transponder at address Block. 
		/// If you are writing to a Mifare Classic based transponder, and you did not login to that specific block before, you can not write.
		/// See MifareLogin for more info.
		/// </summary>
		/// <param name="Block"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public bool WriteDataBlock(int Block, byte [] Value)
		{
			string s = ByteArrToHexStr(Value);

			// The block number is split at 64 here in the same way as in ReadDataBlock. Success
			// means the reader echoed exactly the hex data that was sent.
			if (Block < 64)
				this.BufferTX = "w" + Block.ToString("X2") + s;
			else
				this.BufferTX = "wb" + Block.ToString("X2") + s;

			this.DoTXRX();
			return this.BufferRX == s;
		}

		/// <summary>
		/// WriteValueBlock will write the Value to a transponder in Mifare's Value Block directory structure.
		/// This can be used to store money on a Mifare transponder. 
		/// Only works with Mifare Classic based transponders.
		/// If you are writing to a Mifare Classic based transponder, and you did not login to that specific block before, you can not write. 
		/// See MifareLogin for more info.
		/// </summary>
		/// <param name="Block"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public bool WriteValueBlock(int Block, uint Value)
		{
			//	Only Classic transponders can be used for this function.
			this.BufferTX = "wv" + Block.ToString("X2") + Value.ToString("X8");
			this.DoTXRX();
			return this.BufferRX == Value.ToString("X8");
		}

		/// <summary>
		/// Writes the AFI byte of the ISO15693 transponder.
		/// </summary>
		/// <param name="AFI"></param>
		/// <returns></returns>
		public bool WriteAFI(byte AFI)
		{
			//	Only ISO15693 transponders can be used for this function
			this.BufferTX = "wAFI" + AFI.ToString("X2");
			this.DoTXRX();
			return this.BufferRX == AFI.ToString("X2");
		}

		/// <summary>
		/// Add the value #Value to the amount of credit already on the Mifare Classic tag. 
		/// The return is the new amount of credit on the transponder. Only works on Value Block directory structures.
		/// </summary>
		/// <param name="Block"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public uint CreditValueBlock(int Block, uint Value)
		{
			//	Only Classic transponders can be used for this function.
			this.BufferTX = "+" + Block.ToString("X2") + Value.ToString("X8");
			this.DoTXRX();
			// A new value is accepted only as exactly eight hex digits. Any other reply returns 0,
			// so a failure looks the same as a real balance of zero.
			if (this.BufferRX.Length == 8)
				return Convert.ToUInt32(this.BufferRX, 16);
			else
				return 0;
		}

		/// <summary>
		/// Reduce the amount of credit on a Mifare tag in a value block structure by value.
		/// </summary>
		/// <param name="Block"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public uint DebitValueBlock(int Block, uint Value)
		{
			//	Only Classic transponders can be used for this function.
			this.BufferTX = "-" + Block.ToString("X2") + Value.ToString("X8");
			this.DoTXRX();
			// Same rule as CreditValueBlock: a reply that is not eight hex digits returns 0.
			if (this.BufferRX.Length == 8)
				return Convert.ToUInt32(this.BufferRX, 16);
			else
				return 0;
		}

		/// <summary>
		/// Write a Mifare Classic key to the reader's configuration EEPROM. 
		/// You can use this key from that moment on, to automatically log into Mifare transponders 
		/// (given that those transponders are programmed with the same keys).
		/// </summary>
		/// <param name="Addr"></param>
		/// <param name="Key"></param>
		/// <returns></returns>
		public bool WriteMifareClassicKey(int Addr, byte [] Key)
		{
			this.BufferTX = "wm" + Addr.ToString("X2") + ByteArrToHexStr(Key);
			this.DoTXRX();
			return this.BufferRX == ByteArrToHexStr(Key);
		}

		/// <summary>
		/// Same as above, except for 3DES keys.
		/// </summary>
		/// <param name="Addr"></param>
		/// <param name="Key"></param>
		/// <returns></returns>
		public bool Write3DESKey(int Addr, byte [] Key)
		{
			this.BufferTX = "wd" + Addr.ToString("X2") + ByteArrToHexStr(Key);
			this.DoTXRX();
			return this.BufferRX == ByteArrToHexStr(Key);
		}

		/// <summary>
		/// Use this command to issue a DESFire command to a Mifare DESFire tag. 
		/// You will have to check the returning byte array 
		/// to see if the DESFire tag accepted your command or not.
		/// </summary>
		/// <param name="Data"></param>
		/// <returns></returns>
		public byte [] DESFireTransport(byte [] Data)
		{
			// The frame is the data length as two hex digits, then a fixed "0F", then the data.
			// Data of 256 bytes or more makes the length field longer than two digits.
			this.BufferTX = "t" + Data.GetLength(0).ToString("X2") + "0F" + ByteArrToHexStr(Data);
			this.DoTXRX();
			if (this.BufferRX.Length == 1)
				return null;
			else
				return HexStrToByteArr(this.BufferRX);
		}

		/// <summary>
		/// This command is used to talk to the readers Smart Card Interface.
		/// It sends the given data and returns the datastream received from the Smart Card.
		/// </summary>
		/// <param name="Data"></param>
		/// <returns></returns>
		public byte[] SAMTransport(byte[] Data)
		{
			// Same frame layout as DESFireTransport, with "00" in place of "0F". A one-character
			// reply returns null.
			this.BufferTX = "et" + Data.GetLength(0).ToString("X2") + "00" + ByteArrToHexStr(Data);
			this.DoTXRX();
			if (this.BufferRX.Length == 1)
				return null;
			else
				return HexStrToByteArr(this.BufferRX);
		}

		/// <summary>
		/// This command initiates the Smart Card. 
		/// If DoPPS is set, the reader will negotiate a different smart card baud rate, using the PPS negotiation.
		/// </summary>
		/// <param name="DoPPS"></param>
		/// <returns></returns>
		public byte[] SAMInit(bool DoPPS)
		{
			// The last character picks PPS negotiation: "1" asks for it, "0" does not.
			this.BufferTX = "ei0";
			if (DoPPS)
				BufferTX += "1";
			else
				BufferTX += "0";
			DoTXRX();
			if (BufferRX.Length == 1)
				return null;
			else
				return HexStrToByteArr(this.BufferRX);
		}

		/// <summary>
		/// This command sets the specified GPIO pin either high or low. 
		/// If State is left LOW, the GPIO will be set LOW, if State is HIGH, the GPIO will be set HIGH.
		/// </summary>
		/// <param name="IOPin"></param>
		/// <param name="State"></param>
		/// <returns></returns>
		public LogicalState SetGPIO(GPIO IOPin, LogicalState State)
		{
			BufferTX = "iw";
			switch (IOPin)
			{
				case GPIO.GPIO0:
					BufferTX += "00";
					break;
				case GPIO.GPIO1:
					BufferTX += "01";
					break;
				case GPIO.GPIO2:
					BufferTX += "02";
					break;
				case GPIO.GPIO3:
					BufferTX += "03";
					break;
			}
			if (State == LogicalState.LOW)
				BufferTX += "00";
			else
				BufferTX += "01";

			DoTXRX();
			// The reply is the resulting pin level. Anything other than "01", including an error
			// code, is reported as LOW.
			if (BufferRX == "01")
				return LogicalState.HIGH;
			return LogicalState.LOW;
		}

		/// <summary>
		/// This command reads the status of the specified GPIO. 
		/// A HIGH will indicate that the GPIO is physically high. 
		/// A LOW means that the GPIO is low.
		/// </summary>
		/// <param name="IOPin"></param>
		/// <returns></returns>
		public LogicalState GetGPIO(GPIO IOPin)
		{
			BufferTX = "ir";
			switch (IOPin)
			{
				case GPIO.GPIO0:
					BufferTX += "00";
					break;
				case GPIO.GPIO1:
					BufferTX += "01";
					break;
				case GPIO.GPIO2:
					BufferTX += "02";
					break;
				case GPIO.GPIO3:
					BufferTX += "03";
					break;
			}
			DoTXRX();
			// Same mapping as in SetGPIO: only "01" means HIGH.
			if (BufferRX == "01")
				return LogicalState.HIGH;
			return LogicalState.LOW;
		}

		//	Private functions.
		/// <summary>
		/// Translate a byte array to a hexadecimal string.
		/// </summary>
		/// <param name="Barr"></param>
		/// <returns></returns>
		private string ByteArrToHexStr(byte [] Barr)
		{
			string tmp = "";

			for (int i = 0; i < Barr.Length; i++)
			{
				tmp += Barr[i].ToString("X2");
			}

			return tmp;
		}

		/// <summary>
		/// Translate a hexadecimal string to a byte array.
		/// </summary>
		/// <param name="HexStr"></param>
		/// <returns></returns>
		private byte [] HexStrToByteArr(string HexStr)
		{
			// Each pair of hex digits becomes one byte, so "0A1B" gives { 0x0A, 0x1B }. An odd
			// trailing digit is dropped, and a non-hex pair makes Convert.ToByte throw.
			byte [] BArr = new byte[HexStr.Length / 2];

			for (int i = 0; i < (HexStr.Length/2); i++)
				BArr[i] = Convert.ToByte(HexStr.Substring(i*2, 2), 16);

			return BArr;
		}
	}
	#endregion
}
