/*
 * Runs a Windows Forms window that connects to a reader module over a serial port through the
 * MultiISO CommandSet, finds a tag, and reads or writes one chosen block or page. Each tag family
 * has a handler derived from TXP. The handler configures the reader, selects a tag, checks the UID
 * length and reads or writes the block held in its own selection field. All four handlers share
 * the one CommandSet created on connect. The Mifare 1k tab keeps a key setting for each sector in
 * Sector_t. Login uses that setting before a tree click reads a block, and the tab also handles
 * value blocks. The other three tabs are built in code by AddTagTab, and reader errors caught in
 * the event handlers are logged and end the connection through Disconnect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MultiISO;
using SmartISO;
using System.IO.Ports;

namespace Smart13_56
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Form-level key choice stored for each sector; Login maps it onto the MultiISO key types,
        /// so these values never reach the reader directly.
        /// </summary>
        public enum MifareKeyType : int
        {
            KEY_A = 0,
            KEY_B = 1
        }

        #region
        // item classes
        public class Block_t
        {
            /// <summary>
            /// Cached block contents as an uppercase hex string, 32 characters for a 16-byte block
            /// once Mifare1kReadBlock fills it; empty after Reset.
            /// </summary>
            public string Data = "";
            public Block_t() { Reset(); }

            public void Reset()
            {
                Data = "";
            }

            /// <summary>
            /// Needs at least 32 hex characters, since the Substring calls reach index 31;
            /// Mifare1kReadBlock calls it only right after storing a freshly read block.
            /// </summary>
            public bool IsValueBlock()
            {
                // value-block format: value, inverted value, value, then address bytes 00 FF 00 FF
                if (Data.Substring(0, 8) != Data.Substring(16, 8))
                    return false;
                // Characters 24, 26, 28 and 30 are the starts of bytes 12 to 15, so this and the
                // next test check those four bytes pairwise.
                if (Data.Substring(24, 2) != "00" || Data.Substring(28, 2) != "00")
                    return false;
                if (Data.Substring(26, 2) != "FF" || Data.Substring(30, 2) != "FF")
                    return false;
                // Convert.ToInt32 reads eight hex digits as a signed 32-bit pattern, so the
                // bitwise complement compares directly: "00000005" gives 5, ~5 is -6, and
                // "FFFFFFFA" also parses to -6, so that pair passes.
                if (Convert.ToInt32(Data.Substring(0, 8), 16) != ~Convert.ToInt32(Data.Substring(8, 8), 16))
                    return false;
                return true;
            }

            /// <summary>
            /// Reverses the order of the first four bytes so the hex shows the stored value most
            /// significant byte first: data starting "05000000" gives "00000005".
            /// </summary>
            public string GetValue()
            {
                return Data.Substring(6, 2) + Data.Substring(4, 2) + Data.Substring(2, 2) + Data.Substring(0, 2);
            }
        }

        /// <summary>
        /// Per-sector state for MifareClassic: the cached blocks, the block picked in the tree, and
        /// the key setting Login reads.
        /// </summary>
        public class Sector_t
        {
            public int BlockCount = 0;
            /// <summary>
            /// Room for 16 blocks, but only the first BlockCount entries get Block_t objects; the
            /// others stay null, so loops must stop at BlockCount.
            /// </summary>
            public Block_t[] Blocks = new Block_t[16];
            public int SelectedBlock = 0;
            /// <summary>
            /// Login checks these flags in order, AABB first, then FF, then EEPROM, and falls back
            /// to the manual Key when none is set.
            /// </summary>
            public bool UseTransportKeyAABB = false;
            public bool UseTransportKeyFF = false;
            public bool UseEEPROMKey = false;
            public MifareKeyType KeyType = MifareKeyType.KEY_A;
            /// <summary>
            /// Six-byte manual key, sent only when none of the three Use flags is set;
            /// SetMifare1kKeyHandling_Sector may replace the array with one whose length follows
            /// the text entered.
            /// </summary>
            public byte[] Key = new byte[6];
            /// <summary>
            /// Key slot number passed with the EEPROM login; it is used only when UseEEPROMKey
            /// decides the login.
            /// </summary>
            public byte EEPROM_Key_Addr = 0x00;
            public Sector_t(int nBlocks)
            {
                // BlockCount must be set before Reset, because Reset loops over exactly BlockCount
                // blocks.
                BlockCount = nBlocks;
                for (int i = 0; i < BlockCount; i++)
                    Blocks[i] = new Block_t();
                Reset();
            }

            public void Reset()
            {
                // A fresh or reset sector logs in with the transport key chosen by KeyType, key A
                // by default, with the manual key zeroed.
                UseTransportKeyAABB = true;
                KeyType = MifareKeyType.KEY_A;
                UseTransportKeyFF = false;
                UseEEPROMKey = false;
                for (int i = 0; i < 6; i++)
                    Key[i] = 0x00;
                EEPROM_Key_Addr = 0x00;
                for (int i = 0; i < BlockCount; i++)
                    Blocks[i].Reset();
            }
        }

        // TXP handler classes
        public abstract class TXP
        {
            /// <summary>
            /// Tag types the handlers tell apart. The ISO 15693 and SRX handlers store the detected
            /// subtype; the MifareClassic constructor uses the 1k, 2k and 4k values to size its
            /// sectors.
            /// </summary>
            public enum TXPType_t
            {
                TXP_mifare_1k,
                TXP_mifare_2k,
                TXP_mifare_4k,
                TXP_mifare_Ultralight,
                TXP_mifare_Ultralight_C,
                TXP_ISO15693,
                TXP_ICODE_SL2,
                TXP_ICODE_SL2S,
                TXP_TAGIT_HFI_PLUS_INLAY,
                TXP_TAGIT_HFI_PLUS_CHIP,
                TXP_TAGIT_HFI_STD,
                TXP_TAGIT_HFI_PRO,
                TXP_SRX,
                TXP_SRT512,
                TXP_SRI512,
                TXP_SRI2K,
                TXP_SRI4K,
                TXP_SRIX4K,
            };
            /// <summary>
            /// Set by every subclass constructor; the form passes the same CommandSet to all
            /// handlers, so a SelectTXP call reconfigures the shared reader for every tab.
            /// </summary>
            protected CommandSet cmd;
            public abstract byte[] SelectTXP(ReaderModule Mod);
            public abstract bool WriteData(byte[] Data);
            public abstract byte[] ReadData();

            /// <summary>
            /// Clears the UID box first, so an empty box afterwards means no matching tag;
            /// ShowBlocks relies on that. A found UID is shown as hex and passed to the tab's
            /// SearchAndSelectTXP; otherwise its controls are reset.
            /// </summary>
            public void SearchButtonHandler(TextBox UIDBox, SearchAndSelectTXP SAS, ReaderModule mod)
            {
                UIDBox.Text = "";
                byte[] TXPId = SelectTXP(mod);
                if (TXPId != null)
                {
                    UIDBox.Text = ByteArrToHexStr(TXPId);
                    SAS.SelectButtonClick(TXPId);
                }
                else
                    SAS.ResetControls();
            }

            /// <summary>
            /// Two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF" and an empty array
            /// gives "".
            /// </summary>
            public string ByteArrToHexStr(byte[] Barr)
            {
                string Hstr = "";
                for (int i = 0; i < Barr.Length; i++)
                    Hstr += Barr[i].ToString("X2");
                return Hstr;
            }

            /// <summary>
            /// Takes characters in pairs; an odd trailing character is dropped, so "ABC" gives
            /// {0xAB}, and non-hex pairs make Convert.ToByte throw.
            /// </summary>
            public byte[] HexStrToByteArr(string HexStr)
            {
                int ByteCount = HexStr.Length / 2;
                byte[] Barr = new byte[ByteCount];
                for (int i = 0; i < ByteCount; i++)
                    Barr[i] = Convert.ToByte(HexStr.Substring(i * 2, 2), 16);
                return Barr;
            }
        }

        // Mifare Classic
        public class MifareClassic : TXP
        {
            /// <summary>
            /// Number of valid entries in Sectors: 16, 32 or 40 by tag type, and 0 for any other
            /// type passed to the constructor.
            /// </summary>
            public int SectorCount = 0;
            /// <summary>
            /// Sized for the largest layout; the form only ever builds the 1k variant.
            /// </summary>
            public Sector_t[] Sectors = new Sector_t[40];
            /// <summary>
            /// Index into Sectors chosen by the tree handler; GetBlockAddr and Login both read it,
            /// so it must be set before either is called.
            /// </summary>
            public byte SelectedSector = 0x00;

            // constructor
            public MifareClassic(CommandSet Cmd, TXPType_t TXPType)
            {
                cmd = Cmd;
                if (TXPType == TXPType_t.TXP_mifare_1k)
                {
                    SectorCount = 16;
                    for (int i = 0; i < SectorCount; i++)
                        Sectors[i] = new Sector_t(4);
                }
                else if (TXPType == TXPType_t.TXP_mifare_2k)
                {
                    SectorCount = 32;
                    for (int i = 0; i < SectorCount; i++)
                        Sectors[i] = new Sector_t(4);
                }
                else if (TXPType == TXPType_t.TXP_mifare_4k)
                {
                    // The 4k layout has 32 sectors of 4 blocks followed by 8 sectors of 16 blocks,
                    // 256 blocks in all.
                    SectorCount = 40;
                    for (int i = 0; i < 32; i++)
                        Sectors[i] = new Sector_t(4);
                    for (int i = 32; i < SectorCount; i++)
                        Sectors[i] = new Sector_t(16);
                }
            }

            // methods
            public void Reset()
            {
                for (int i = 0; i < SectorCount; i++)
                    Sectors[i].Reset();
            }

            /// <summary>
            /// Turns sector and block into an absolute block number: sector 5 block 2 is 5*4+2 =
            /// 22, and sector 33 block 3 is 128+1*16+3 = 147.
            /// </summary>
            private int GetBlockAddr()
            {
                if (SelectedSector < 32)
                    return (SelectedSector * 4 + Sectors[SelectedSector].SelectedBlock);
                else
                    return (128 + (SelectedSector - 32) * 16 + Sectors[SelectedSector].SelectedBlock);
            }

            /// <summary>
            /// Authenticates the selected sector with the key source its Sector_t names. It returns
            /// the reader's result and must follow a successful SelectTXP before blocks of that
            /// sector are read or written.
            /// </summary>
            public bool Login()
            {
                byte SectorAddr;
                if (SelectedSector < 32)
                    SectorAddr = SelectedSector;
                else
                {
                    // For sectors from 32 upward, the sector number goes to the reader as 0x20
                    // plus four times its low four bits: sector 33 gives 32 + 1*4 = 36.
                    SectorAddr = (byte)(SelectedSector & 0x20);
                    SectorAddr += (byte)((SelectedSector & 0x0F) * 4);
                }

                // The transport-key branch picks the AA or BB key from KeyType.
                if (Sectors[SelectedSector].UseTransportKeyAABB)
                {
                    if (Sectors[SelectedSector].KeyType == MifareKeyType.KEY_A)
                        return (cmd.MifareLogin(SectorAddr, MultiISO.MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_AA));
                    else
                        return (cmd.MifareLogin(SectorAddr, MultiISO.MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_BB));
                }
                else if (Sectors[SelectedSector].UseTransportKeyFF)
                    return (cmd.MifareLogin(SectorAddr, MultiISO.MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_FF));
                else if (Sectors[SelectedSector].UseEEPROMKey)
                {
                    if (Sectors[SelectedSector].KeyType == MifareKeyType.KEY_A)
                        return (cmd.MifareLogin(SectorAddr, MultiISO.MifareKeyType.MIFARE_CLASSIC_KEYA, Sectors[SelectedSector].EEPROM_Key_Addr));
                    else
                        return (cmd.MifareLogin(SectorAddr, MultiISO.MifareKeyType.MIFARE_CLASSIC_KEYB, Sectors[SelectedSector].EEPROM_Key_Addr));
                }
                else
                {
                    if (Sectors[SelectedSector].KeyType == MifareKeyType.KEY_A)
                        return (cmd.MifareLogin(SectorAddr, MultiISO.MifareKeyType.MIFARE_CLASSIC_KEYA, Sectors[SelectedSector].Key));
                    else
                        return (cmd.MifareLogin(SectorAddr, MultiISO.MifareKeyType.MIFARE_CLASSIC_KEYB, Sectors[SelectedSector].Key));
                }
            }

            // TXP methods
            public override bool WriteData(byte[] Data)
            {
                // Reads and writes go to GetBlockAddr, so they reach the block last picked in the
                // tree of the sector Login authenticated.
                return (cmd.WriteDataBlock(GetBlockAddr(), Data));
            }

            public override byte[] ReadData()
            {
                return (cmd.ReadDataBlock(GetBlockAddr()));
            }

            /// <summary>
            /// The value-block calls use the same block address; their results are passed back
            /// unchanged.
            /// </summary>
            public bool WriteValueData(UInt32 Value)
            {
                return (cmd.WriteValueBlock(GetBlockAddr(), Value));
            }

            public UInt32 CreditValueData(UInt32 Value)
            {
                return (cmd.CreditValueBlock(GetBlockAddr(), Value));
            }

            public UInt32 DebitValueData(UInt32 Value)
            {
                return (cmd.DebitValueBlock(GetBlockAddr(), Value));
            }

            /// <summary>
            /// On a SMART13_56 module, selects ISO 14443 A and clears two configuration flags. The
            /// protection-byte flag is cleared only from firmware 1.6 on: 1.5 skips it, while 1.6
            /// and 2.0 set it.
            /// </summary>
            public override byte[] SelectTXP(ReaderModule Mod)
            {
                if (Mod.Module == ReaderType.SMART13_56)
                {
                    cmd.SetTagType(TagType.TT_ISO14443A);
                    cmd.SetConfigurationFlag(ConfigFlag.FLAG_IS_DF_IC_TYPE_USED, false);
                    cmd.SetConfigurationFlag(ConfigFlag.FLAG_ISO_14443_B_AFI_USED, false);
                    if (Mod.FirmwareVersionMajor > 1 || (Mod.FirmwareVersionMajor == 1 && Mod.FirmwareVersionMinor >= 6))
                        cmd.SetConfigurationFlag(ConfigFlag.FLAG_PROTECTION_BYTE_USED, false);
                }

                byte[] TXPId = cmd.Select();
                if (TXPId != null)
                {
                    // Accepts only a 4- or 7-byte UID; any other length, or no answer, returns
                    // null and counts as no card.
                    if (TXPId.GetLength(0) == 4 || TXPId.GetLength(0) == 7)
                        return (TXPId);
                }
                return null;
            }
        }

        // Mifare Ultralight
        public class MifareUltraLight : TXP
        {
            /// <summary>
            /// Page number used by ReadData and WriteData; the page list sets it from its index, 0
            /// to 15.
            /// </summary>
            public int SelectedPage = 0;
            public MifareUltraLight(CommandSet Cmd) { cmd = Cmd; }

            // TXP methods
            public override byte[] SelectTXP(ReaderModule Mod)
            {
                if (Mod.Module == ReaderType.SMART13_56)
                {
                    cmd.SetTagType(TagType.TT_ISO14443A);
                    cmd.SetConfigurationFlag(ConfigFlag.FLAG_IS_DF_IC_TYPE_USED, false);
                    cmd.SetConfigurationFlag(ConfigFlag.FLAG_ISO_14443_B_AFI_USED, false);
                    if (Mod.FirmwareVersionMajor > 1 || (Mod.FirmwareVersionMajor == 1 && Mod.FirmwareVersionMinor >= 6))
                        cmd.SetConfigurationFlag(ConfigFlag.FLAG_PROTECTION_BYTE_USED, false);
                }

                byte[] TXPId = cmd.Select();
                if (TXPId != null)
                {
                    // This handler accepts only a 7-byte UID, so a 4-byte one is treated as not
                    // found.
                    if (TXPId.GetLength(0) == 7)
                        return (TXPId);
                }
                return null;
            }

            public override byte[] ReadData()
            {
                // The page number goes to ReadDataBlock unchanged; WriteDataButtonHandler expects
                // this read to return 16 bytes, starting at the chosen page.
                return (cmd.ReadDataBlock(SelectedPage));
            }

            public override bool WriteData(byte[] Data)
            {
                return (cmd.WriteDataBlock(SelectedPage, Data));
            }

            /// <summary>
            /// Reads 16 bytes from the chosen page and keeps bytes 4 to 15. It puts the box's text
            /// in front, so eight hex digits in the box give a 32-digit, 16-byte buffer, then
            /// writes it. After a successful write, the first four bytes go back into the box.
            /// </summary>
            public void WriteDataButtonHandler(TextBox tb, SearchAndSelectTXP SAS)
            {
                byte[] Data = ReadData();
                if (Data != null && Data.GetLength(0) == 16)
                {
                    // Substring(8, 24) drops the first eight hex digits, the chosen page's current
                    // four bytes, and keeps the other twelve bytes as read.
                    Data = HexStrToByteArr(tb.Text + ByteArrToHexStr(Data).Substring(8, 24));
                    if (WriteData(Data))
                        tb.Text = ByteArrToHexStr(Data).Substring(0, 8);
                    else
                    {
                        SAS.ResetControls();
                        MessageBox.Show("Error writing page!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    SAS.ResetControls();
                    MessageBox.Show("Error writing page!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public class ISO15693 : TXP
        {
            /// <summary>
            /// Detected subtype; reset to the generic value on each successful select and read by
            /// GetTXPTypeString.
            /// </summary>
            TXPType_t TXPType = TXPType_t.TXP_ISO15693;
            /// <summary>
            /// Block count of the detected subtype; stays 0 when a search fails or the UID bytes
            /// match no case below, and then ShowBlocks lists no blocks.
            /// </summary>
            public int BlockCnt = 0;
            public int SelectedBlock = 0;

            public ISO15693(CommandSet Cmd) { cmd = Cmd; }

            public override byte[] SelectTXP(ReaderModule Mod)
            {
                // Cleared before selecting so a failed search leaves no block count from an
                // earlier tag.
                BlockCnt = 0;
                if (Mod.Module == ReaderType.SMART13_56)
                {
                    cmd.SetTagType(TagType.TT_ISO15693);
                    cmd.SetConfigurationFlag(ConfigFlag.FLAG_IS_DF_IC_TYPE_USED, false);
                    cmd.SetConfigurationFlag(ConfigFlag.FLAG_ISO_14443_B_AFI_USED, false);
                    if (Mod.FirmwareVersionMajor > 1 || (Mod.FirmwareVersionMajor == 1 && Mod.FirmwareVersionMinor >= 6))
                        cmd.SetConfigurationFlag(ConfigFlag.FLAG_PROTECTION_BYTE_USED, false);
                }
                byte[] TXPId = cmd.Select();
                // Only an 8-byte UID is accepted; bytes 1 and 2 choose the subtype.
                if (TXPId != null && TXPId.GetLength(0) == 8)
                {
                    TXPType = TXPType_t.TXP_ISO15693;
                    switch (TXPId[1])
                    {
                        case 0x04:
                            switch (TXPId[2])
                            {
                                case 0x01:
                                    TXPType = TXPType_t.TXP_ICODE_SL2;
                                    BlockCnt = 28;
                                    break;
                                case 0x02:
                                    TXPType = TXPType_t.TXP_ICODE_SL2S;
                                    BlockCnt = 40;
                                    break;
                            }
                            break;
                        case 0x07:
                            switch (TXPId[2])
                            {
                                case 0x00:  // TagIT HFI Plus (Inlay)
                                    TXPType = TXPType_t.TXP_TAGIT_HFI_PLUS_INLAY;
                                    BlockCnt = 64;
                                    break;
                                case 0x80:  // TagIT HFI Plus Chip
                                    TXPType = TXPType_t.TXP_TAGIT_HFI_PLUS_CHIP;
                                    BlockCnt = 64;
                                    break;
                                case 0xC0:  // TagIT HFI
                                    TXPType = TXPType_t.TXP_TAGIT_HFI_STD;
                                    BlockCnt = 8;
                                    break;
                                case 0xC2:  // TagIT HFI Pro
                                    TXPType = TXPType_t.TXP_TAGIT_HFI_PRO;
                                    BlockCnt = 8;
                                    break;
                            }
                            break;
                    }
                    // An unmatched byte pair still returns the UID, leaving the generic type with
                    // zero blocks.
                    return (TXPId);
                }
                return null;
            }

            public override byte[] ReadData()
            {
                // Only an exactly 4-byte answer is returned, which ReadTagData's eight-digit
                // Substring depends on.
                byte[] Data = cmd.ReadDataBlock(SelectedBlock);
                if (Data != null && Data.GetLength(0) == 4)
                    return (Data);
                return (null);
            }

            public override bool WriteData(byte[] Data)
            {
                return (cmd.WriteDataBlock(SelectedBlock, Data));
            }

            /// <summary>
            /// Label text for the type stored by the last SelectTXP, shown by ShowBlocks; unmatched
            /// types fall to the generic label.
            /// </summary>
            public string GetTXPTypeString()
            {
                if (TXPType == TXPType_t.TXP_ICODE_SL2)
                    return ("ICode SL2 Tag");
                else if (TXPType == TXPType_t.TXP_ICODE_SL2S)
                    return ("ICode SL2-S Tag");
                else if (TXPType == TXPType_t.TXP_TAGIT_HFI_PLUS_INLAY)
                    return ("TagIT HFI Plus Inlay");
                else if (TXPType == TXPType_t.TXP_TAGIT_HFI_PLUS_CHIP)
                    return ("TagIT HFI Plus Chip");
                else if (TXPType == TXPType_t.TXP_TAGIT_HFI_STD)
                    return ("TagIT HFI Standard Tag");
                else if (TXPType == TXPType_t.TXP_TAGIT_HFI_PRO)
                    return ("TagIT HFI Pro Tag");
                else
                    return ("ISO 15693 Tag");
            }
        }

        public class SRX : TXP
        {
            /// <summary>
            /// Detected subtype, reset on each successful select and read by GetTXPTypeString.
            /// </summary>
            TXPType_t TXPType = TXPType_t.TXP_SRX;
            public int BlockCnt = 0;
            public int SelectedBlock = 0;

            public SRX(CommandSet Cmd) { cmd = Cmd; }

            public override byte[] SelectTXP(ReaderModule Mod)
            {
                // Cleared first so a failed search reports zero blocks.
                BlockCnt = 0;
                if (Mod.Module == ReaderType.SMART13_56)
                {
                    cmd.SetTagType(TagType.TT_SRX);
                    cmd.SetConfigurationFlag(ConfigFlag.FLAG_IS_DF_IC_TYPE_USED, false);
                    cmd.SetConfigurationFlag(ConfigFlag.FLAG_ISO_14443_B_AFI_USED, false);
                    if (Mod.FirmwareVersionMajor > 1 || (Mod.FirmwareVersionMajor == 1 && Mod.FirmwareVersionMinor >= 6))
                        cmd.SetConfigurationFlag(ConfigFlag.FLAG_PROTECTION_BYTE_USED, false);
                }
                byte[] TXPId = cmd.Select();
                if (TXPId != null && TXPId.GetLength(0) == 8)
                {
                    TXPType = TXPType_t.TXP_SRX;
                    // The subtype is classified only when the first two UID bytes are 0xD0 and
                    // 0x02; any other 8-byte UID is returned as the generic type with zero blocks.
                    if (TXPId[0] == 0xD0 && TXPId[1] == 0x02)
                    {
                        // Shifting right by two drops the low two bits of byte 2: 0x1C gives 0x07,
                        // which selects TXP_SRI4K with 128 blocks.
                        switch (TXPId[2] >> 2)
                        {
                            case 0x000C:
                                TXPType = TXPType_t.TXP_SRT512;
                                BlockCnt = 16;
                                break;
                            case 0x0006:
                                TXPType = TXPType_t.TXP_SRI512;
                                BlockCnt = 16;
                                break;
                            case 0x000F:
                                TXPType = TXPType_t.TXP_SRI2K;
                                BlockCnt = 64;
                                break;
                            case 0x0007:
                                TXPType = TXPType_t.TXP_SRI4K;
                                BlockCnt = 128;
                                break;
                            case 0x0003:
                                TXPType = TXPType_t.TXP_SRIX4K;
                                BlockCnt = 128;
                                break;
                        }
                    }
                    return (TXPId);
                }
                return null;
            }

            public override byte[] ReadData()
            {
                // As in the ISO 15693 handler, only a 4-byte block is passed back.
                byte[] Data = cmd.ReadDataBlock(SelectedBlock);
                if (Data != null && Data.GetLength(0) == 4)
                    return (Data);
                return (null);
            }

            public override bool WriteData(byte[] Data)
            {
                return (cmd.WriteDataBlock(SelectedBlock, Data));
            }

            /// <summary>
            /// Label text for the type stored by the last SelectTXP.
            /// </summary>
            public string GetTXPTypeString()
            {
                if (TXPType == TXPType_t.TXP_SRT512)
                    return ("SRT512 Tag");
                else if (TXPType == TXPType_t.TXP_SRI512)
                    return ("SRI512 Tag");
                else if (TXPType == TXPType_t.TXP_SRI2K)
                    return ("SRI2K Tag");
                else if (TXPType == TXPType_t.TXP_SRI4K)
                    return ("SRI4K Tag");
                else if (TXPType == TXPType_t.TXP_SRIX4K)
                    return ("SRIX4K Tag");
                else
                    return ("SRX Tag");
            }
        }
        #endregion

        #region
        // reader connection
        private CommandSet cmd;
        /// <summary>
        /// Module type and firmware version read on connect; every SelectTXP call gets it to choose
        /// its configuration steps.
        /// </summary>
        private ReaderModule mod;
        /// <summary>
        /// Log kept in lbLog with a limit of 500; each caught reader exception is added here before
        /// disconnecting.
        /// </summary>
        private Log myLog;
        /// <summary>
        /// Created only in btConnect_Click, so the form's hex helpers and all Mifare handlers need
        /// a successful connect first.
        /// </summary>
        private MifareClassic mifare1k;
        private SearchAndSelectTXP SASHandlerMifare1k;

        /// <summary>
        /// InitTagTabs must run before Disconnect, because Disconnect resets the SAS handlers and
        /// tab pages it creates; with cmd still null, Disconnect skips the port and only sets the
        /// idle state.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // Ports present when the form opens are listed; ports added later do not appear until
            // restart.
            cbPort.Items.AddRange(SerialPort.GetPortNames());
            cbBaudrate.Text = "9600";
            myLog = new Log(lbLog, 500);

            // the 1k tree: 16 sectors of 4 blocks, as tvHandlerMifare1k expects
            tvMifare1k.Nodes.Add("Mifare 1k");
            // Builds 16 sectors of 4 blocks in the same order that tvHandlerMifare1k walks by
            // index.
            for (int i = 0; i < 16; i++)
            {
                tvMifare1k.Nodes[0].Nodes.Add("Sector " + i.ToString());
                for (int j = 0; j < 4; j++)
                    tvMifare1k.Nodes[0].Nodes[i].Nodes.Add("Block " + j.ToString());
            }
            tvMifare1k.Nodes[0].Expand();

            // a found card enables the tree and its key handling
            SASHandlerMifare1k = new SearchAndSelectTXP(Mifare1kSearchButton, tbMifare1kUID, 2);
            SASHandlerMifare1k.AddControl(tvMifare1k);
            SASHandlerMifare1k.AddControl(gbMifare1k_KeyHandling);
            InitTagTabs();
            Disconnect();
        }

        private void btConnect_Click(object sender, EventArgs e)
        {
            try
            {
                // A new CommandSet is built on every connect from the chosen port and baud rate.
                // The four handlers are then rebuilt on it, dropping any key settings held by the
                // previous MifareClassic.
                cmd = new CommandSet(cbPort.Text, Convert.ToInt32(cbBaudrate.Text), lbLog, 500);
                cmd.Connect();
                mod = cmd.GetFirmwareVersion();
                // Shows the module type and firmware as "major.minor", for example " 1.6" after
                // the type name.
                lbModule.Text = mod.Module.ToString() + " " + mod.FirmwareVersionMajor.ToString() + "." + mod.FirmwareVersionMinor.ToString();
                mifare1k = new MifareClassic(cmd, TXP.TXPType_t.TXP_mifare_1k);
                mifareUL = new MifareUltraLight(cmd);
                iso15693 = new ISO15693(cmd);
                srx = new SRX(cmd);
                foreach (TabPage tab in TagTabs)
                    tab.Enabled = true;
                btConnect.Enabled = false;
                btDisconnect.Enabled = true;
                Mifare1kSearchButton.Enabled = true;
            }
            catch (Exception ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btDisconnect_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Closes the port and resets the card controls.
        /// </summary>
        private void Disconnect()
        {
            // Safe to call before any connect or after a failed one, since the port is closed only
            // when a CommandSet exists.
            if (cmd != null)
                cmd.Disconnect();
            lbModule.Text = "Not connected";
            btConnect.Enabled = true;
            btDisconnect.Enabled = false;
            Mifare1kSearchButton.Enabled = false;
            SASHandlerMifare1k.ResetControls();
            tbMifare1k_RawData.Text = "";
            gbMifare1k_SelectedBlock.Text = "Selected Block";
            gbMifare1k_SelectedBlock.Enabled = false;
            foreach (TabPage tab in TagTabs)
                tab.Enabled = false;
            SASHandlerUltraLight.ResetControls();
            SASHandlerISO15693.ResetControls();
            SASHandlerSRX.ResetControls();
            tbUltraLightData.Text = "";
            tbISO15693Data.Text = "";
            tbSRXData.Text = "";
            lbISO15693Type.Text = "";
            lbSRXType.Text = "";
        }

        /// <summary>
        /// Delegates to mifare1k, so these two helpers work only after a successful connect.
        /// </summary>
        private string ByteArrToHexStr(byte[] Barr)
        {
            return mifare1k.ByteArrToHexStr(Barr);
        }

        private byte[] HexStrToByteArr(string HexStr)
        {
            return mifare1k.HexStrToByteArr(HexStr);
        }
        #endregion

        #region
        // Mifare Ultralight, ISO 15693 and SRX forms components
        private MifareUltraLight mifareUL;
        private ISO15693 iso15693;
        private SRX srx;
        /// <summary>
        /// The three code-built tabs, enabled and disabled together on connect and disconnect.
        /// </summary>
        private TabPage[] TagTabs = new TabPage[3];
        private TextBox tbUltraLightUID, tbISO15693UID, tbSRXUID;
        private Label lbISO15693Type, lbSRXType;
        private MyListBox lbUltraLightPages;
        private MyComboBox cbISO15693Block, cbSRXBlock;
        private MyHexBox tbUltraLightData, tbISO15693Data, tbSRXData;
        private SearchAndSelectTXP SASHandlerUltraLight, SASHandlerISO15693, SASHandlerSRX;

        private void InitTagTabs()
        {
            // Lists pages 0 to 15; the list index is used directly as the page number.
            lbUltraLightPages = new MyListBox(8, 64, 120, 212, 2, "Pages");
            for (int i = 0; i < 16; i++)
                lbUltraLightPages.Items.Add("Page " + i.ToString());
            lbUltraLightPages.SelectedIndexChanged += new EventHandler(UltraLightPages_SelectedIndexChanged);
            tbUltraLightData = new MyHexBox(224, 64, 8, 0, 3, "Page data");
            TagTabs[0] = AddTagTab("Mifare Ultralight", lbUltraLightPages, tbUltraLightData, null,
                new EventHandler(UltraLightSearchButton_Click), new EventHandler(UltraLightWriteButton_Click), out tbUltraLightUID, out SASHandlerUltraLight);

            // The block items are filled by ShowBlocks after a search, so the list starts empty.
            cbISO15693Block = new MyComboBox(88, 64, 4, 2, "Block");
            cbISO15693Block.SelectedIndexChanged += new EventHandler(ISO15693Block_SelectedIndexChanged);
            tbISO15693Data = new MyHexBox(88, 96, 8, 0, 3, "Data");
            lbISO15693Type = new Label();
            TagTabs[1] = AddTagTab("ISO 15693", cbISO15693Block, tbISO15693Data, lbISO15693Type,
                new EventHandler(ISO15693SearchButton_Click), new EventHandler(ISO15693WriteButton_Click), out tbISO15693UID, out SASHandlerISO15693);

            cbSRXBlock = new MyComboBox(88, 64, 4, 2, "Block");
            cbSRXBlock.SelectedIndexChanged += new EventHandler(SRXBlock_SelectedIndexChanged);
            tbSRXData = new MyHexBox(88, 96, 8, 0, 3, "Data");
            lbSRXType = new Label();
            TagTabs[2] = AddTagTab("SRX", cbSRXBlock, tbSRXData, lbSRXType,
                new EventHandler(SRXSearchButton_Click), new EventHandler(SRXWriteButton_Click), out tbSRXUID, out SASHandlerSRX);
        }

        /// <summary>
        /// One tag tab: Search with the UID box (and the tag type label), the page or block
        /// chooser, the data box and its Write button, which a found tag enables.
        /// </summary>
        private TabPage AddTagTab(string Caption, Control Chooser, MyHexBox DataBox, Label TypeLabel,
            EventHandler Search, EventHandler Write, out TextBox UIDBox, out SearchAndSelectTXP SAS)
        {
            TabPage tab = new TabPage(Caption);
            Button SearchButton = new Button();
            SearchButton.Text = "Search";
            SearchButton.Location = new Point(8, 8);
            SearchButton.Click += Search;
            Label UIDLabel = new Label();
            UIDLabel.Text = "UID";
            UIDLabel.AutoSize = true;
            UIDLabel.Location = new Point(96, 12);
            UIDBox = new TextBox();
            UIDBox.ReadOnly = true;
            UIDBox.Location = new Point(128, 9);
            UIDBox.Size = new Size(160, 20);
            Button WriteButton = new Button();
            WriteButton.Text = "Write";
            WriteButton.Location = new Point(DataBox.Right + 8, DataBox.Top - 1);
            WriteButton.Click += Write;
            tab.Controls.AddRange(new Control[] { SearchButton, UIDLabel, UIDBox, Chooser, DataBox, WriteButton });
            // Only the ISO 15693 and SRX tabs pass a type label; the Ultralight tab passes null.
            if (TypeLabel != null)
            {
                TypeLabel.AutoSize = true;
                TypeLabel.Location = new Point(304, 12);
                tab.Controls.Add(TypeLabel);
            }
            // Tabs appear in tcTags in the order AddTagTab is called.
            tcTags.TabPages.Add(tab);

            SAS = new SearchAndSelectTXP(SearchButton, UIDBox, 3);
            SAS.AddControl(Chooser);
            SAS.AddControl(DataBox);
            SAS.AddControl(WriteButton);
            return tab;
        }

        /// <summary>
        /// Reads the chosen page or block into the data box: the first four bytes, which are the
        /// chosen page of an Ultralight's four.
        /// </summary>
        private void ReadTagData(TXP Handler, TextBox DataBox, string What)
        {
            try
            {
                byte[] Data = Handler.ReadData();
                if (Data != null)
                    DataBox.Text = Handler.ByteArrToHexStr(Data).Substring(0, 8);
                else
                {
                    DataBox.Text = "";
                    MessageBox.Show("Error reading " + What + "!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the data box's four bytes to the chosen block of an ISO 15693 or SRX tag, then
        /// reads the block again.
        /// </summary>
        private void WriteTagData(TXP Handler, TextBox DataBox)
        {
            try
            {
                if (!Handler.WriteData(Handler.HexStrToByteArr(DataBox.Text)))
                    MessageBox.Show("Error writing block!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ReadTagData(Handler, DataBox, "block");
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Offers the found tag's blocks and shows its type; no tag offers none.
        /// </summary>
        private void ShowBlocks(ComboBox Blocks, TextBox UIDBox, Label TypeLabel, string Type, int BlockCnt)
        {
            Blocks.Items.Clear();
            Blocks.Text = "";
            TypeLabel.Text = "";
            // An empty UID box means SearchButtonHandler found no tag, so the list and label stay
            // empty.
            if (UIDBox.Text == "")
                return;
            TypeLabel.Text = Type + ", " + BlockCnt.ToString() + " blocks";
            for (int i = 0; i < BlockCnt; i++)
                Blocks.Items.Add(i.ToString());
        }

        private void UltraLightSearchButton_Click(object sender, EventArgs e)
        {
            try
            {
                mifareUL.SearchButtonHandler(tbUltraLightUID, SASHandlerUltraLight, mod);
                // Clearing the page choice raises no read, because the selection handler ignores
                // negative indexes; the user must pick a page again after each search.
                lbUltraLightPages.SelectedIndex = -1;
                tbUltraLightData.Text = "";
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UltraLightPages_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbUltraLightPages.SelectedIndex < 0)
                return;
            // The list index is the page number, 0 to 15.
            mifareUL.SelectedPage = lbUltraLightPages.SelectedIndex;
            ReadTagData(mifareUL, tbUltraLightData, "page");
        }

        private void UltraLightWriteButton_Click(object sender, EventArgs e)
        {
            try
            {
                mifareUL.WriteDataButtonHandler(tbUltraLightData, SASHandlerUltraLight);
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ISO15693SearchButton_Click(object sender, EventArgs e)
        {
            try
            {
                iso15693.SearchButtonHandler(tbISO15693UID, SASHandlerISO15693, mod);
                ShowBlocks(cbISO15693Block, tbISO15693UID, lbISO15693Type, iso15693.GetTXPTypeString(), iso15693.BlockCnt);
                tbISO15693Data.Text = "";
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ISO15693Block_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbISO15693Block.SelectedIndex < 0)
                return;
            // The list index is the block number, as ShowBlocks fills the items in order.
            iso15693.SelectedBlock = cbISO15693Block.SelectedIndex;
            ReadTagData(iso15693, tbISO15693Data, "block");
        }

        private void ISO15693WriteButton_Click(object sender, EventArgs e)
        {
            WriteTagData(iso15693, tbISO15693Data);
        }

        private void SRXSearchButton_Click(object sender, EventArgs e)
        {
            try
            {
                srx.SearchButtonHandler(tbSRXUID, SASHandlerSRX, mod);
                ShowBlocks(cbSRXBlock, tbSRXUID, lbSRXType, srx.GetTXPTypeString(), srx.BlockCnt);
                tbSRXData.Text = "";
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SRXBlock_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbSRXBlock.SelectedIndex < 0)
                return;
            // Same index-to-block rule as the ISO 15693 list.
            srx.SelectedBlock = cbSRXBlock.SelectedIndex;
            ReadTagData(srx, tbSRXData, "block");
        }

        private void SRXWriteButton_Click(object sender, EventArgs e)
        {
            WriteTagData(srx, tbSRXData);
        }
        #endregion

        #region
        // Mifare 1k forms components
        public void Mifare1kSearchButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A new search also disables the selected-block group until a block node is picked
                // in the tree.
                mifare1k.SearchButtonHandler(tbMifare1kUID, SASHandlerMifare1k, mod);
                gbMifare1k_SelectedBlock.Enabled = false;
                gbMifare1k_SelectedBlock.Text = "Selected Block";
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Copies the radio buttons and text boxes into one sector. The EEPROM slot is parsed as
        /// hex, so "1F" stores 31. The key array is replaced only when manual key is chosen, so
        /// other modes keep the old manual key.
        /// </summary>
        private void SetMifare1kKeyHandling_Sector(int SectorAddr)
        {
            mifare1k.Sectors[SectorAddr].UseTransportKeyAABB = rbMifare1k_TransKeyAABB.Checked;
            mifare1k.Sectors[SectorAddr].UseTransportKeyFF = rbMifare1k_TransKeyFF.Checked;
            mifare1k.Sectors[SectorAddr].UseEEPROMKey = rbMifare1k_EEPROMKey.Checked;
            if (rbMifare1k_TypeA.Checked)
                mifare1k.Sectors[SectorAddr].KeyType = MifareKeyType.KEY_A;
            else
                mifare1k.Sectors[SectorAddr].KeyType = MifareKeyType.KEY_B;
            mifare1k.Sectors[SectorAddr].EEPROM_Key_Addr = Convert.ToByte(tbMifare1k_EEPROMKey.Text, 16);
            if (rbMifare1k_ManualKey.Checked)
            {
                mifare1k.Sectors[SectorAddr].Key = HexStrToByteArr(tbMifare1k_EnterKey.Text);
            }
        }

        private void Mifare1kWriteDataButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The block is read back after the write whether it succeeded or not; the read
                // uses the sector authenticated by the last tree click.
                if (!mifare1k.WriteData(HexStrToByteArr(tbMifare1k_RawData.Text)))
                    MessageBox.Show("Error writing data-block!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Mifare1kReadBlock();
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Finds the selected sector or block node among the 16 sectors and loads that sector's key
        /// setting into the controls. For a block node, it reselects the card, checks that the UID
        /// equals the one from the last search, logs in and reads the block. Any other outcome
        /// clears the block view.
        /// </summary>
        private void tvHandlerMifare1k()
        {
            bool SectorNodeCheck = false;
            bool BlockNodeCheck = false;
            try
            {
                for (int i = 0; i < 16; i++)
                {
                    // if sector node is clicked (selected)
                    if (tvMifare1k.Nodes[0].Nodes[i].IsSelected)
                    {
                        mifare1k.SelectedSector = (byte)i;
                        mifare1k.Sectors[i].SelectedBlock = 0;
                        SectorNodeCheck = true;
                        break;
                    }
                    else if (tvMifare1k.Nodes[0].Nodes[i].IsExpanded)  // sector node is expanded
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            // if block node is clicked
                            if (tvMifare1k.Nodes[0].Nodes[i].Nodes[j].IsSelected)
                            {
                                mifare1k.SelectedSector = (byte)i;
                                mifare1k.Sectors[i].SelectedBlock = j;
                                SectorNodeCheck = true;
                                BlockNodeCheck = true;
                                // This break leaves only the block loop; the check below then ends
                                // the sector loop.
                                break;
                            }
                        }
                    }

                    if (SectorNodeCheck)
                        break;
                }

                // if some sector or block node is selected
                if (SectorNodeCheck)
                {
                    // show the key handling of its sector
                    rbMifare1k_TransKeyAABB.Checked = mifare1k.Sectors[mifare1k.SelectedSector].UseTransportKeyAABB;
                    rbMifare1k_TransKeyFF.Checked = mifare1k.Sectors[mifare1k.SelectedSector].UseTransportKeyFF;
                    rbMifare1k_EEPROMKey.Checked = mifare1k.Sectors[mifare1k.SelectedSector].UseEEPROMKey;
                    // Manual key counts as chosen exactly when none of the other three key sources
                    // is set for the sector.
                    rbMifare1k_ManualKey.Checked = (!rbMifare1k_TransKeyAABB.Checked) && (!rbMifare1k_TransKeyFF.Checked)
                                                            && (!rbMifare1k_EEPROMKey.Checked);
                    if (mifare1k.Sectors[mifare1k.SelectedSector].KeyType == MifareKeyType.KEY_A)
                        rbMifare1k_TypeA.Checked = true;
                    else
                        rbMifare1k_TypeB.Checked = true;
                    tbMifare1k_EEPROMKey.Text = mifare1k.Sectors[mifare1k.SelectedSector].EEPROM_Key_Addr.ToString("X2");
                    tbMifare1k_EnterKey.Text = ByteArrToHexStr(mifare1k.Sectors[mifare1k.SelectedSector].Key);
                
                    gbMifare1k_KeyHandling.Text = "Key Handling (Sector " + mifare1k.SelectedSector.ToString() + ")";
                    if (BlockNodeCheck)
                    {
                        gbMifare1k_SelectedBlock.Text = "Selected Block (" + tvMifare1k.Nodes[0].Nodes[mifare1k.SelectedSector].Text + " - " +
                            tvMifare1k.Nodes[0].Nodes[mifare1k.SelectedSector].Nodes[mifare1k.Sectors[mifare1k.SelectedSector].SelectedBlock].Text + ")";
                        gbMifare1k_SelectedBlock.Enabled = true;
                        // automatically search and select the card, log in and read the block
                        byte[] Id = mifare1k.SelectTXP(mod);
                        if (Id == null)
                            MessageBox.Show("Card not found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else if (ByteArrToHexStr(Id) != tbMifare1kUID.Text)
                            MessageBox.Show("Wrong card!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else if (!mifare1k.Login())
                            MessageBox.Show("Authentication failed!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                        {
                            Mifare1kReadBlock();
                            // Returns so the clearing steps below run only when no block was read.
                            return;
                        }
                    }
                }

                tbMifare1k_RawData.Text = "";
                gbMifare1k_SelectedBlock.Text = "Selected Block";
                gbMifare1k_SelectedBlock.Enabled = false;
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void tvMifare1k_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Selects the clicked node first so the IsSelected checks in tvHandlerMifare1k see it.
            tvMifare1k.SelectedNode = e.Node;
            tvHandlerMifare1k();
        }

        private void tvMifare1k_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Up, Down and Right arrow releases reselect; every key release is marked
            // handled.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Right)
                tvHandlerMifare1k();
            e.Handled = true;
        }
        
        private void Mifare1kApplyButton_Click(object sender, EventArgs e)
        {
            // With one setting for the card, the controls are copied into every sector up to
            // SectorCount; otherwise only into the selected sector.
            if (cbMifare1k_UseOneSetting.Checked)
            {
                for (int i = 0; i < mifare1k.SectorCount; i++)
                {
                    mifare1k.Sectors[i].UseTransportKeyAABB = rbMifare1k_TransKeyAABB.Checked;
                    mifare1k.Sectors[i].UseTransportKeyFF = rbMifare1k_TransKeyFF.Checked;
                    mifare1k.Sectors[i].UseEEPROMKey = rbMifare1k_EEPROMKey.Checked;
                    if (rbMifare1k_TypeA.Checked)
                        mifare1k.Sectors[i].KeyType = MifareKeyType.KEY_A;
                    else
                        mifare1k.Sectors[i].KeyType = MifareKeyType.KEY_B;
                    // The same hex slot parse as in SetMifare1kKeyHandling_Sector; each sector
                    // gets its own key array from the text.
                    mifare1k.Sectors[i].EEPROM_Key_Addr = Convert.ToByte(tbMifare1k_EEPROMKey.Text, 16);
                    if (rbMifare1k_ManualKey.Checked)
                    {
                        mifare1k.Sectors[i].Key = HexStrToByteArr(tbMifare1k_EnterKey.Text);
                    }
                }
            }
            else
                SetMifare1kKeyHandling_Sector(mifare1k.SelectedSector);
        }

        /// <summary>
        /// Updates only the group title; the settings are stored when Apply is pressed.
        /// </summary>
        private void cbMifare1k_UseOneSetting_CheckedChanged(object sender, EventArgs e)
        {
            if (cbMifare1k_UseOneSetting.Checked)
                gbMifare1k_KeyHandling.Text = "Key Handling (Card)";
            else
                gbMifare1k_KeyHandling.Text = "Key Handling (Sector " + mifare1k.SelectedSector.ToString() + ")";
        }

        private void Mifare1kWriteValueButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The value box is read as hex, so "10" writes 16; the block is read back only
                // after a successful write.
                if (!mifare1k.WriteValueData(Convert.ToUInt32(tbMifare1k_ValueData.Text, 16)))
                    MessageBox.Show("Error writing value-block!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    Mifare1kReadBlock();
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Mifare1kCreditButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The returned value is ignored; the read that follows shows the block as the card
                // now holds it, and the same holds for debit.
                mifare1k.CreditValueData(Convert.ToUInt32(tbMifare1k_Credit.Text, 16));
                Mifare1kReadBlock();
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Mifare1kDebitButton_Click(object sender, EventArgs e)
        {
            try
            {
                mifare1k.DebitValueData(Convert.ToUInt32(tbMifare1k_Debit.Text, 16));
                Mifare1kReadBlock();
            }
            catch (ApplicationException ex)
            {
                myLog.AddLine(ex.Message);
                Disconnect();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Reads the selected block, caches its hex in that sector's Block_t and shows it. If the
        /// data has the value-block layout, it also shows the value and enables credit and debit;
        /// otherwise it clears the value and disables both.
        /// </summary>
        private void Mifare1kReadBlock()
        {
            byte[] Ret = mifare1k.ReadData();
            if (Ret != null)
            {
                // The cache must be updated before IsValueBlock, which checks the stored string
                // rather than the returned bytes.
                mifare1k.Sectors[mifare1k.SelectedSector].Blocks[mifare1k.Sectors[mifare1k.SelectedSector].SelectedBlock].Data = ByteArrToHexStr(Ret);
                tbMifare1k_RawData.Text = ByteArrToHexStr(Ret);
                if (mifare1k.Sectors[mifare1k.SelectedSector].Blocks[mifare1k.Sectors[mifare1k.SelectedSector].SelectedBlock].IsValueBlock())
                {
                    tbMifare1k_ValueData.Text = mifare1k.Sectors[mifare1k.SelectedSector].Blocks[mifare1k.Sectors[mifare1k.SelectedSector].SelectedBlock].GetValue();
                    Mifare1kCreditButton.Enabled = true;
                    Mifare1kDebitButton.Enabled = true;
                }
                else
                {
                    tbMifare1k_ValueData.Text = "";
                    Mifare1kCreditButton.Enabled = false;
                    Mifare1kDebitButton.Enabled = false;
                }
            }
            else
            {
                tbMifare1k_RawData.Text = "";
                MessageBox.Show("Error reading block!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion
    }

    /// <summary>
    /// Combo box with a caption label placed 70 pixels to its left, used for the block lists; typed
    /// input is blocked.
    /// </summary>
    public class MyComboBox : ComboBox
    {
        private Label lbl;
        public MyComboBox(int X, int Y, int MaxLength, int TabIndex, string Caption)
        {
            Init(X, Y, MaxLength, TabIndex);
            lbl = new Label();
            lbl.Text = Caption;
            // The caption sits in front of the box and slightly lower, 70 pixels left and 4 down
            // from the box's position.
            lbl.Location = new Point(X - 70, Y + 4);
            // The label first lives in the box's own controls; OnParentChanged moves it to the
            // parent once the box is placed.
            base.Controls.Add(lbl);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // The caption is placed beside the box, so it belongs to the box's parent.
            if ((lbl != null) && (Parent != null))
                Parent.Controls.Add(lbl);
        }

        private void Init(int X, int Y, int MaxLength, int TabIndex)
        {
            base.MaxLength = MaxLength;
            // Width grows by 8 pixels per allowed character plus 10: MaxLength 4 gives 42 pixels.
            Size = new Size(10 + 8 * MaxLength, 20);
            Location = new Point(X, Y);
            base.TabIndex = TabIndex;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Marks every key press as handled, so no typed character is accepted and a block can
            // only be picked from the list.
            e.Handled = true;
        }
    }
}
