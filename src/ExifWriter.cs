/*
 * Copies a JPEG file and inserts, right after its start-of-image marker, a new APP1 Exif segment.
 * The segment holds maker, model, description, software name, the current date and time, and a GPS
 * block with latitude, longitude and the "Tokyo" datum. It is built byte by byte in an ArrayList:
 * each directory entry that points at data gets four zero bytes whose list index is remembered,
 * and once the data is appended those bytes are overwritten with its offset. Offsets count from
 * the TIFF header at list index 8, hence every "al.Count - 8". The rest of the source file follows
 * unchanged.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// JPEGファイルに位置情報を書き込む
	/// </summary>
	public class ExifWriter
	{
		/// <summary>
		/// These three values are written as ASCII in IFD0; the description also decides whether a
		/// UserComment entry goes into the Exif IFD.
		/// </summary>
		private string m_maker;
		private string m_imageDesc;
		private string m_model;
		
		/// <summary>
		/// 作成者
		/// </summary>
		public string Maker
		{
			get{ return m_maker;}
			set{m_maker=value;}
		}
		/// <summary>
		/// 画像の説明
		/// </summary>
		public string ImageDescription
		{
			get{ return m_imageDesc;}
			set{m_imageDesc=value;}
		}
		/// <summary>
		/// 機種名
		/// </summary>
		public string Model
		{
			get{ return m_model;}
			set{m_model=value;}
		}
		/// <summary>
		/// ExifWriterクラスのコンストラクタ
		/// </summary>
		public ExifWriter()
		{
			// Defaults used until a caller sets the properties.
			m_maker="SHARP";
			m_imageDesc="ImadokoNavi";
			m_model="W-ZERO3";
		}
		/// <summary>
		/// exifを作る
		/// </summary>
		/// <param name="importFile">作元</param>
		/// <param name="exportFile">作先</param>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		public void CreateExifImage(string importFile, string exportFile, string latitude, string longitude)
		{
			// latitude and longitude are expected as a reference character followed by
			// whole-number degrees:minutes:seconds, such as N35:39:29. Anything else throws only
			// after the export file has been created and partly written.
			FileStream importFileStream = null;
			FileStream exportFileStream = null;
			try
			{
				importFileStream = new FileStream(importFile, FileMode.Open);
				exportFileStream = new FileStream(exportFile, FileMode.Create);
				BinaryReader importBReader = new BinaryReader(importFileStream);

				// Only the two start-of-image bytes are checked, each copied to the output before
				// the next check, so a failing input still leaves a partial export file.
				byte b = importBReader.ReadByte();
				if(b != 0xff)
					throw new System.FormatException("正しいJPEGファイルじゃないです。");
				exportFileStream.WriteByte(b);
				b = importBReader.ReadByte();
				if(b != 0xd8)
					throw new System.FormatException("正しいJPEGファイルじゃないです。");
				exportFileStream.WriteByte(b);
				
				// APP1 marker; its length field is the first two list entries, filled in at the
				// end.
				exportFileStream.WriteByte(0xff);
				exportFileStream.WriteByte(0xe1);

				ArrayList al = new ArrayList();

				//2byte サイズ
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				//'Exif'
				al.Add((byte)0x45);
				al.Add((byte)0x78);
				al.Add((byte)0x69);
				al.Add((byte)0x66);
				//2byte 0x0000
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				
				//Exif Header
				//Byte Order
				al.Add((byte)0x49);
				// Declares little-endian order. Every number written through BitConverter is
				// emitted in the machine's byte order, so the two agree on little-endian hardware.
				al.Add((byte)0x49);
				//2byte 0x2a00
				al.Add((byte)0x2a);
				al.Add((byte)0x00);
				//4byte 0x00000008
				al.Add((byte)0x08);
				// The first IFD begins 8 bytes after the TIFF header, directly after this field,
				// which is list index 16.
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//2byte アイテム数
				al.Add((byte)0x07);//7 item
				// This count must equal the seven entries appended below. Each entry is 12 bytes:
				// tag, type, count, then either the value or an offset to it.
				al.Add((byte)0x00);

				byte[] descBytes;
				byte[] makerBytes;
				byte[] modelBytes;
				byte[] softwareBytes;
				byte[] dateBytes;
				// Each *Pos holds the list index of a 4-byte offset placeholder that is patched
				// once its data is appended.
				int descPos;
				int makerPos;
				int modelPos;
				int softwarePos;
				int datePos;
				int gpsPos;
				int exifPos;
				
				//アイテム
				{
					//Image Description

					//付加情報ID
					al.Add((byte)0x0E);
					al.Add((byte)0x01);
					//付加情報フォーマット ASCII
					al.Add((byte)0x02);
					al.Add((byte)0x00);

					//画像の説明のサイズ
					descBytes = System.Text.Encoding.ASCII.GetBytes(ImageDescription);
					// The count includes the terminating zero written after the text: the default
					// description is 11 bytes, so its count is 12.
					byte[] d = BitConverter.GetBytes(descBytes.Length+1);
					foreach(byte b2 in d)
					{
						al.Add(b2);
					}

					//相対位置
					descPos = al.Count;
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
				}
				{
					//Maker

					//付加情報ID
					al.Add((byte)0x0F);
					al.Add((byte)0x01);
					//付加情報フォーマット ASCII
					al.Add((byte)0x02);
					al.Add((byte)0x00);
					{
						//Makerのサイズ
						makerBytes = System.Text.Encoding.ASCII.GetBytes(Maker);
						byte[] d = BitConverter.GetBytes(makerBytes.Length+1);
						foreach(byte b2 in d)
						{
							al.Add(b2);
						}

						//相対位置
						makerPos = al.Count;
						al.Add((byte)0x00);
						al.Add((byte)0x00);
						al.Add((byte)0x00);
						al.Add((byte)0x00);
					}
				}
				{
					//Model

					//付加情報ID
					al.Add((byte)0x10);
					al.Add((byte)0x01);
					//付加情報フォーマット ASCII
					al.Add((byte)0x02);
					al.Add((byte)0x00);

					//Modelのサイズ
					modelBytes = System.Text.Encoding.ASCII.GetBytes(Model);
					byte[] d = BitConverter.GetBytes(modelBytes.Length+1);
					foreach(byte b2 in d)
					{
						al.Add(b2);
					}

					//相対位置
					modelPos = al.Count;
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
				}
				{
					//Software

					//付加情報ID
					al.Add((byte)0x31);
					al.Add((byte)0x01);
					//付加情報フォーマット ASCII
					al.Add((byte)0x02);
					al.Add((byte)0x00);

					//Softwareのサイズ
					softwareBytes = System.Text.Encoding.ASCII.GetBytes("CyriNo_ImadokoNavi");
					byte[] d = BitConverter.GetBytes(softwareBytes.Length+1);
					foreach(byte b2 in d)
					{
						al.Add(b2);
					}

					//相対位置
					softwarePos = al.Count;
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
				}
				{
					//日付けと時刻
					string targetDate = DateTime.Now.ToString("yyyy:MM:dd HH:mm:ss");
					dateBytes = System.Text.Encoding.ASCII.GetBytes(targetDate);

					//付加情報ID
					al.Add((byte)0x32);
					al.Add((byte)0x01);
					//付加情報フォーマット ASCII
					al.Add((byte)0x02);
					al.Add((byte)0x00);

					//バイトサイズ(文字数 + 0x00)
					byte[] d = BitConverter.GetBytes(20);

					foreach(byte b2 in d)
					{
						al.Add(b2);
					}

					//相対位置
					datePos = al.Count;
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
				}
				{
					//GPS IFD Pointer
					al.Add((byte)0x25);
					al.Add((byte)0x88);
					//LONG
					al.Add((byte)0x04);
					al.Add((byte)0x00);
					// Count of one; the 4-byte value field receives the offset of the GPS sub-IFD
					// itself.
					al.Add((byte)0x01);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					//相対位置
					gpsPos = al.Count;
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
				}
				{
					//Exif IFD Pointer
					al.Add((byte)0x69);
					al.Add((byte)0x87);
					//LONG
					al.Add((byte)0x04);
					al.Add((byte)0x00);
					al.Add((byte)0x01);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					//相対位置
					exifPos = al.Count;
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
				}
				
				//次のIFDの位置 (次のIFDはない)
				al.Add((byte)0x00);
				// A zero next-IFD pointer ends the chain of main directories.
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//Image Descriptionの相対位置
				byte[] offsetBytes = BitConverter.GetBytes(al.Count - 8);
				// Worked offset: the seven entries occupy list indexes 18 to 101 and the next
				// pointer 102 to 105, so data starts at index 106, offset 98. The description
				// placeholder at indexes 26 to 29 therefore receives 98 in little-endian order.
				foreach(byte bs in offsetBytes)
				{	
					al[descPos] = bs;
					descPos++;
				}

				//Image Description
				foreach(byte b1 in descBytes)
				{
					al.Add(b1);
				}
				// This zero terminates the string, which is why every ASCII count adds one.
				al.Add((byte)0x00);

				//Makerの相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[makerPos] = bs;
					makerPos++;
				}
				//Maker
				foreach(byte b3 in makerBytes)
				{
					al.Add(b3);
				}
				al.Add((byte)0x00);

				//Modelの相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[modelPos] = bs;
					modelPos++;
				}
				//Model
				foreach(byte b2 in modelBytes)
				{
					al.Add(b2);
				}
				al.Add((byte)0x00);

				//dateTime
				//dateTimeの相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[datePos] = bs;
					datePos++;
				}
				//dateTime
				foreach(byte b5 in dateBytes)
				{
					al.Add(b5);
				}
				al.Add((byte)0x00);

				//software
				//softwareの相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[softwarePos] = bs;
					softwarePos++;
				}
				//software ソフトがバージョンアップすると長さは変更される
				foreach(byte b4 in softwareBytes)
				{
					al.Add(b4);
				}
				al.Add((byte)0x00);

				//GPS IFDの相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[gpsPos] = bs;
					gpsPos++;
				}

				//GPS IFD
				//2byte アイテム数
				al.Add((byte)0x06);//6 item
				// Must match the six entries below: version, latitude reference, latitude,
				// longitude reference, longitude and map datum.
				al.Add((byte)0x00);

				//GPSVersionID BYTE 4個 2.0.0.0
				al.Add((byte)0x00);
				// Four BYTE values fit in the value field, so the version is stored inline with no
				// offset.
				al.Add((byte)0x00);
				al.Add((byte)0x01);
				al.Add((byte)0x00);
				al.Add((byte)0x04);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x02);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//GPSLatitudeRef ASCII
				al.Add((byte)0x01);
				// The two-byte reference, the first character of latitude and a zero, fits in the
				// value field and is stored inline, padded with zeros; casting the char to byte
				// keeps only its low 8 bits.
				al.Add((byte)0x00);
				al.Add((byte)0x02);
				al.Add((byte)0x00);
				al.Add((byte)0x02);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)latitude[0]);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//GPSLatitude RATIONAL 3個
				al.Add((byte)0x02);
				// Three RATIONALs need 24 bytes, more than the value field holds, so an offset
				// placeholder follows.
				al.Add((byte)0x00);
				al.Add((byte)0x05);
				al.Add((byte)0x00);
				al.Add((byte)0x03);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				//相対位置
				int latPos = al.Count;
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//GPSLongitudeRef ASCII
				al.Add((byte)0x03);
				al.Add((byte)0x00);
				al.Add((byte)0x02);
				al.Add((byte)0x00);
				al.Add((byte)0x02);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)longitude[0]);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//GPSLongitude RATIONAL 3個
				al.Add((byte)0x04);
				al.Add((byte)0x00);
				al.Add((byte)0x05);
				al.Add((byte)0x00);
				al.Add((byte)0x03);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				//相対位置
				int lonPos = al.Count;
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//GPSMapDatum ASCII
				al.Add((byte)0x12);
				// A count of 6 covers the five letters of Tokyo plus the terminator.
				al.Add((byte)0x00);
				al.Add((byte)0x02);
				al.Add((byte)0x00);
				al.Add((byte)0x06);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				//相対位置
				int datumPos = al.Count;
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//次のIFDの位置 (次のIFDはない)
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//緯度の相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[latPos] = bs;
					latPos++;
				}

				//緯度 度:分:秒
				string[] latItems = latitude.Substring(1).Split(':');
				// The reference character is skipped and the rest must split into exactly three
				// parts: N35:39:29 gives 35, 39 and 29.
				if(latItems.Length != 3)
					throw new System.Exception("位置情報取得に失敗しました");
				int latDeg = int.Parse(latItems[0]);
				int latMin = int.Parse(latItems[1]);
				// Each RATIONAL is a 4-byte numerator then a 4-byte denominator. Seconds are
				// multiplied by 1000 and paired with denominator 1000, so 29 is stored as
				// 29000/1000; int.Parse accepts only whole numbers, so fractional seconds throw.
				int latSec = int.Parse(latItems[2]) * 1000;
				foreach(byte b6 in BitConverter.GetBytes(latDeg))
				{
					al.Add(b6);
				}
				//分母 1
				al.Add((byte)0x01);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				foreach(byte b6 in BitConverter.GetBytes(latMin))
				{
					al.Add(b6);
				}
				//分母 1
				al.Add((byte)0x01);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				foreach(byte b6 in BitConverter.GetBytes(latSec))
				{
					al.Add(b6);
				}
				//分母 1000
				al.Add((byte)0xe8);
				al.Add((byte)0x03);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//経度の相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[lonPos] = bs;
					lonPos++;
				}

				//経度 度:分:秒
				string[] lonItems = longitude.Substring(1).Split(':');
				if(lonItems.Length != 3)
					throw new System.Exception("位置情報取得に失敗しました");
				int lonDeg = int.Parse(lonItems[0]);
				int lonMin = int.Parse(lonItems[1]);
				int lonSec = int.Parse(lonItems[2]) * 1000;
				foreach(byte b6 in BitConverter.GetBytes(lonDeg))
				{
					al.Add(b6);
				}
				//分母 1
				al.Add((byte)0x01);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				foreach(byte b6 in BitConverter.GetBytes(lonMin))
				{
					al.Add(b6);
				}
				//分母 1
				al.Add((byte)0x01);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				foreach(byte b6 in BitConverter.GetBytes(lonSec))
				{
					al.Add(b6);
				}
				//分母 1000
				al.Add((byte)0xe8);
				al.Add((byte)0x03);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//測地系の相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[datumPos] = bs;
					datumPos++;
				}
				//測地系
				foreach(byte b6 in System.Text.Encoding.ASCII.GetBytes("Tokyo"))
				{
					al.Add(b6);
				}
				al.Add((byte)0x00);

				//Exif IFDの相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[exifPos] = bs;
					exifPos++;
				}

				//Exif IFD
				//2byte アイテム数
				if(this.m_imageDesc.Length == 0)
				{
					al.Add((byte)0x02);//2 item
				}
				else
				{
					al.Add((byte)0x03);//3 item
				}
				// The entry count uses the same empty-description test that decides below whether
				// the UserComment entry is written, so both must change together.
				al.Add((byte)0x00);
				
				//DateTimeOriginal
				al.Add((byte)0x03);
				al.Add((byte)0x90);
				//ASCII
				al.Add((byte)0x02);
				al.Add((byte)0x00);
				// 0x14 is 20, the 19-character date plus terminator; the same dateBytes as in IFD0
				// are reused.
				al.Add((byte)0x14);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				//位置
				int dateOriginalPos = al.Count;
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//DateTimeDigitized
				al.Add((byte)0x04);
				al.Add((byte)0x90);
				//ASCII
				al.Add((byte)0x02);
				al.Add((byte)0x00);
				al.Add((byte)0x14);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				//位置
				int dateDigitizedPos = al.Count;
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//最後の項目
				int commentPos = 0;
				byte[] commentBytes = null;

				//User Commentを書き込む
				if(this.m_imageDesc.Length != 0)
				{
					//付加情報ID
					al.Add((byte)0x86);
					al.Add((byte)0x92);
					//付加情報フォーマット UNDEFINED(1バイト)
					al.Add((byte)0x07);
					// The comment uses Encoding.Default rather than ASCII, so non-ASCII
					// description text survives here. Its count adds 8 for the character-code
					// prefix and 1 for the terminator, so 11 bytes of text give 20.
					al.Add((byte)0x00);

					//書き込む内容
					commentBytes = System.Text.Encoding.Default.GetBytes(this.m_imageDesc);
					//UserCommentの長さ(文字数 + 0x00 + 8)
					foreach(byte b7 in BitConverter.GetBytes(commentBytes.Length + 1 + 8))
					{
						al.Add(b7);
					}

					//相対位置
					commentPos = al.Count;
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
				}

				//次のIFDの位置 (次のIFDはない)
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);
				al.Add((byte)0x00);

				//DateTimeOriginalの相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[dateOriginalPos] = bs;
					dateOriginalPos++;
				}

				//DateTimeOriginal
				foreach(byte b7 in dateBytes)
				{
					al.Add(b7);
				}
				al.Add((byte)0x00);
				//DateTimeDigitizedの相対位置
				offsetBytes = BitConverter.GetBytes(al.Count - 8);
				foreach(byte bs in offsetBytes)
				{
					al[dateDigitizedPos] = bs;
					dateDigitizedPos++;
				}

				//DateTimeDigitized
				foreach(byte b7 in dateBytes)
				{
					al.Add(b7);
				}
				al.Add((byte)0x00);

				if(this.m_imageDesc.Length != 0)
				{
					//User Commentの相対位置
					offsetBytes = BitConverter.GetBytes(al.Count - 8);
					foreach(byte bs in offsetBytes)
					{
						al[commentPos] = bs;
						commentPos++;
					}
					//文字コード(未定義)
					al.Add((byte)0x00);
					// Eight zero bytes form the character-code prefix included in the count above.
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);
					al.Add((byte)0x00);

					//CommentItem
					foreach(byte bt in commentBytes)
					{
						al.Add(bt);
					}

					al.Add((byte)0x00);
				}

				//2byte サイズ
				byte[] sizeBytes = BitConverter.GetBytes((short)al.Count);
				// A JPEG segment length is big-endian and counts its own two bytes but not the
				// marker, so al.Count is written high byte first into the two reserved entries.
				al[0] = sizeBytes[1];
				al[1] = sizeBytes[0];

				// Writes the segment one byte at a time, unboxing each list entry.
				foreach(object o in al)
				{
					exportFileStream.WriteByte((byte)o);
				}
				// Everything after the first two source bytes is read into one buffer and
				// appended, so any segments already in the file remain, following the new APP1.
				byte[] buf = new byte[importFileStream.Length - importFileStream.Position];
				int readLength = importFileStream.Read(buf, 0, buf.Length);
				exportFileStream.Write(buf, 0, readLength);
				
			}
			catch
			{
				// Rethrows unchanged; the finally block closes both streams whether or not writing
				// finished.
				throw;
			}
			finally
			{
				if(importFileStream != null)
					importFileStream.Close();
				if(exportFileStream != null)
					exportFileStream.Close();
			}
		}
	}
}
