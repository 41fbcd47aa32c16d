using Microsoft.Extensions.Logging;
using System.Text;
using System.Xml;

namespace ZenriVel.DotNetShared.SDCards
{
    public class SDCardShowConfig
    {
        /// <summary>
        /// The binary header is fixed at this size on both read and write, and the XML marker
        /// always starts right after it.
        /// </summary>
        private const int BinHeaderLen = 512;

        private const string RallerexShowFilesHeader = "lorsbf";
        private const int RALLEREXShowEmbedFilesVer = 2;
        private const int DaySize = 4;
        private const int DayBase = 8;

        private const string XtndXmlCardGuid = "CardID";
        private const string XtndXmlCreatedAt = "CreatedAt";
        private const string XtndXmlFileIdText = "ID";
        private const string XtndXmlFileNameText = "FileName";
        private const string XtndXmlFileNodeText = "File";
        private const string XtndXmlFilePathText = "FilePath";
        private const string XtndXmlFillerFileHeader = "FillerFile";
        private const string XtndXmlShowFilesHeader = "ShowFiles";
        private const string XtndXmlStartFileHeader = "StartFile";
        private const string XtndXmlVersionNodeText = "SaveFileVersion";

        private const string XtndXmlMultiSDCardsHeader = "SDCardSet";
        private const string XtndXmlSDCardsMaxText = "TotalCards";
        private const string XtndXmlSDCardsSeqText = "ThisCardSequence";
        private const string XtndXmlSDCardHeader = "Card";
        private const string XtndXmlSDCardCardId = "ID";
        private const string XtndXmlSDCardHeaderPorts = "Ports";
        private const string XtndXmlSDCardHeaderPortsQty = "Qty";
        private const string XtndXmlSDCardPortTxt = "Port";
        private const string XtndXmlSDCardPortIslink = "IsLink";
        private const string XtndXmlSDCardPortNetworkType = "NetType";
        private const string XtndXmlSDCardPortNetworkId = "NetID";
        private const string XtndXmlSDCardPortNetworkSpeed = "Speed";
        private const string XtndXmlSDCardPortComment = "Comment";

        /// <summary>
        /// These raw ASCII bytes sit between the header and the XML. They spell the same text as
        /// the XML root element name.
        /// </summary>
        private static readonly byte[] RallerexShowFilesHeaderBytes = Encoding.ASCII.GetBytes(RallerexShowFilesHeader);

        private readonly ILogger logger = Global.LogFactory.CreateLogger("SDCardShowConfig");
        /// <summary>
        /// There are seven slots indexed by DayOfWeek, with Sunday at 0. Null entries are left as
        /// zero bytes in the header.
        /// </summary>
        private readonly ShowScheduleDef?[] schedule = new ShowScheduleDef[TimeConstants.DaysPerWeek];

        public bool IsFirstCard => CardOrdinal == 1;

        public int CardOrdinal { get; private set; } = 1;

        public List<SDSequenceFile> ShowFiles { get; } = new();

        public SDSequenceFile? FillerFile { get; set; } = null;

        /// <summary>
        /// This file, when defined, is always played at the start of a day (and
        /// started when the board power cycles while a schedule is active) 
        /// </summary>
        public SDSequenceFile? StartFile { get; set; } = null;

        /// <summary>
        /// Indicates whether or not a new sequence can interrupt a playing sequence 
        /// </summary>
        public bool Interruptable { get; set; } = false;

        public bool IsLinkable { get; set; } = false;
        public string? CardId { get; set; } = null;
        public string? CreatedAt { get; set; } = null;
        /// <summary>
        /// Indicates that the content of this sequence also contains G3-only CIRCUITS commands
        /// </summary>
        public bool G3OrNewer { get; set; } = false;
        public SDBetweenShows BetweenShowOpt { get; set; } = SDBetweenShows.On;
        public SDScheduleType PlaySchedType { get; set; } = SDScheduleType.Continuous;
        public SDPlayType PlayType { get; set; } = SDPlayType.Schedule;
        public List<Card> Cards { get; } = new List<Card>();

        /// <summary>
        /// This value is only true when reading back a file that can be saved properly; it is not an indication of
        /// whether or not something is playing on the director 
        /// </summary>
        public bool CanEdit { get; private set; } = false;

        /// <summary>
        /// This is only used when creating a new card
        /// </summary>
        public bool ExternalSync { get; set; } = false;

        public static async Task<SDCardShowConfig> ReadFileAsync(string filepath)
        {
            var fileInfo = new FileInfo(filepath);
            if (fileInfo.Length < BinHeaderLen)
            {
                // The length is checked before opening, so anything shorter than the fixed header
                // fails early.
                throw new FileLoadException("SD config file is too short");
            }

            var result = new SDCardShowConfig();
            result.logger.LogInformation("Reading SD config file: " + filepath);
            await using var fileStream = fileInfo.OpenRead();

            var binHeader = new byte[BinHeaderLen];
            // A single read must return all 512 bytes, or the file is refused.
            if (await fileStream.ReadAsync(binHeader, 0, binHeader.Length).ConfigureAwait(false) != BinHeaderLen)
            {
                throw new IOException("Unable to read SD config file header");
            }

            var binMarker = new byte[RallerexShowFilesHeaderBytes.Length];
            // If the file ends before the marker, the header alone gives the settings and one card.
            if (await fileStream.ReadAsync(binMarker, 0, binMarker.Length).ConfigureAwait(false) != binMarker.Length)
            {
                // No embedded XML configuration
                result.Cards.Add(new Card());
                result.ExtractScheduleBufferInformation(binHeader);
                return result;
            }

            var match = true;
            // The comparison is shifted by one byte, so a match means bytes 1 to 5 of what was
            // read equal the first five marker characters. The one extra byte read below then
            // leaves the stream just past the last marker character.
            for (var i = 1; i < binMarker.Length && match; i++)
            {
                match = binMarker[i] == RallerexShowFilesHeaderBytes[i - 1];
            }

            if (match)
            {
                // We matched all the characters EXCEPT we're missing the first character. This can happen because
                // the "Y2K lookup table" could have ended exactly in the zero terminator byte and the file position
                // is pointing at the first 'i'. This MIGHT be an indicator that our compression algorithm let one extra
                // blob get through (and the director really doesn't seem to mind!) and so we'll handle it here. We know
                // that entries near the end of the table are all zero bytes -- those all compress to zero, so anything
                // that gets over the 127 limit are NONZERO bytes -- so finding an EOF in the middle of this binary marker
                // therefore means we're pointing at the first i in lorshowfilesv2
                await fileStream.ReadAsync(binMarker, 0, 1).ConfigureAwait(false);
            }
            else if (!binMarker.SequenceEqual(RallerexShowFilesHeaderBytes))
            {
                // Without the marker there is no XML, so the header alone gives the settings and
                // one card, just like the short-read case.
                result.Cards.Add(new Card());
                result.ExtractScheduleBufferInformation(binHeader);
                return result;
            }

            var elementName = string.Empty;
            // The XML reader starts at the current stream position, directly after the marker.
            using var xmlReader = XmlReader.Create(fileStream, new XmlReaderSettings { Async = true });
            while (await xmlReader.ReadAsync())
            {
                if (xmlReader.IsStartElement())
                {
                    switch (xmlReader.Name)
                    {
                        // Files from a newer format version are refused. A missing or non-numeric
                        // version is also rejected, while older versions are accepted.
                        case RallerexShowFilesHeader:
                            var ver = xmlReader.GetAttribute(XtndXmlVersionNodeText);
                            if (ver == null)
                            {
                                throw new FileLoadException("Missing file version");
                            }
                            if (!int.TryParse(ver, out var verNum))
                            {
                                throw new FileLoadException("Invalid file version");
                            }
                            if (verNum > RALLEREXShowEmbedFilesVer)
                            {
                                throw new InvalidOperationException("Card created with a later version of the software");
                            }
                            result.CardId = xmlReader.GetAttribute(XtndXmlCardGuid);
                            result.CreatedAt = xmlReader.GetAttribute(XtndXmlCreatedAt);
                            break;

                        case XtndXmlShowFilesHeader:
                            using (var subtreeReader = xmlReader.ReadSubtree())
                            {
                                await subtreeReader.MoveToContentAsync().ConfigureAwait(false);
                                // File entries with no name, no path or a non-integer ID are
                                // dropped without error. The ID read here becomes
                                // OriginalFileIndex.
                                while (subtreeReader.ReadToFollowing(XtndXmlFileNodeText))
                                {
                                    var thisFileName = subtreeReader.GetAttribute(XtndXmlFileNameText);
                                    var thisFilePath = subtreeReader.GetAttribute(XtndXmlFilePathText);
                                    var thisIndexText = subtreeReader.GetAttribute(XtndXmlFileIdText);
                                    if (!string.IsNullOrEmpty(thisFileName) && !string.IsNullOrEmpty(thisFilePath) && int.TryParse(thisIndexText, out var thisIndex))
                                    {
                                        result.ShowFiles.Add(new SDSequenceFile(thisIndex, thisFileName, thisFilePath));
                                    }
                                }
                            }
                            break;

                        case XtndXmlStartFileHeader:
                            var startFileName = xmlReader.GetAttribute(XtndXmlFileNameText);
                            var startFilePath = xmlReader.GetAttribute(XtndXmlFilePathText);
                            if (string.IsNullOrEmpty(startFileName) || string.IsNullOrEmpty(startFilePath))
                            {
                                break;
                            }
                            // Start and filler files always get index 0; an empty name or path
                            // leaves the property null.
                            result.StartFile = new SDSequenceFile(0, startFileName, startFilePath);
                            break;

                        case XtndXmlFillerFileHeader:
                            var fillerFileName = xmlReader.GetAttribute(XtndXmlFileNameText);
                            var fillerFilePath = xmlReader.GetAttribute(XtndXmlFilePathText);
                            if (string.IsNullOrEmpty(fillerFileName) || string.IsNullOrEmpty(fillerFilePath))
                            {
                                break;
                            }
                            result.FillerFile = new SDSequenceFile(0, fillerFileName, fillerFilePath);
                            break;

                        // Multi-card stuff here
                        case XtndXmlMultiSDCardsHeader:
                            using (var subtreeReader = xmlReader.ReadSubtree())
                            {
                                await result.LoadCardSet(subtreeReader);
                                break;
                            }
                    }
                }
            }

            // Just in case
            if (result.Cards.Count == 0)
            {
                // This guarantees at least one card, so SaveFileAsync with cardNumber 0 and the
                // header port defaults always have a target.
                result.Cards.Add(new Card());
            }

            // The header is read first but decoded last, because the default port speeds below
            // need CardOrdinal and Cards, which only the XML sets.
            result.ExtractScheduleBufferInformation(binHeader);
            return result;
        }

        public async Task SaveFileAsync(string filepath, int cardNumber, CancellationToken cancellationToken)
        {
            // cardNumber is a zero-based index into Cards.
            if (cardNumber < 0 || cardNumber >= Cards.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(cardNumber));
            }

            // This must be set before BuildScheduleBuffer, because the sync byte depends on
            // IsFirstCard. cardNumber is zero-based: cardNumber 0 writes ThisCardSequence "1".
            CardOrdinal = cardNumber + 1;
            logger.LogInformation("Writing SD config file: " + filepath);

            await using var fileStream = File.Create(filepath, 4096, FileOptions.Asynchronous);

            var binHeader = BuildScheduleBuffer(Cards[cardNumber]);
            await fileStream.WriteAsync(binHeader, cancellationToken).ConfigureAwait(false);
            // File.Create has already truncated the target, so cancelling here leaves a partial
            // file.
            cancellationToken.ThrowIfCancellationRequested();
            await fileStream.WriteAsync(RallerexShowFilesHeaderBytes, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            // The writer is declared after the stream, so it is disposed first and flushes into
            // the stream before the stream closes.
            await using var xmlWriter = XmlWriter.Create(fileStream, new XmlWriterSettings { Async = true, Indent = true });
            await xmlWriter.WriteStartElementAsync(null, RallerexShowFilesHeader, null).ConfigureAwait(false);
            xmlWriter.WriteAttributeString(XtndXmlVersionNodeText, XmlConvert.ToString(RALLEREXShowEmbedFilesVer));
            xmlWriter.WriteAttributeString(XtndXmlCreatedAt, CreatedAt);
            // The generated ID is stored on the instance, so saving each card of a set in turn
            // writes the same CardId to every card.
            xmlWriter.WriteAttributeString(XtndXmlCardGuid, CardId ??= NewCardId());

            await xmlWriter.WriteStartElementAsync(null, XtndXmlShowFilesHeader, null).ConfigureAwait(false);
            // This is the last index: three files write "2" and an empty list writes "-1". The
            // reader does not use it.
            xmlWriter.WriteAttributeString("Max", XmlConvert.ToString(ShowFiles.Count - 1));

            // List of show sequence files

            for (var i = 0; i < ShowFiles.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var showFile = ShowFiles[i];
                await xmlWriter.WriteStartElementAsync(null, XtndXmlFileNodeText, null).ConfigureAwait(false);
                // IDs are renumbered by list position, so OriginalFileIndex read back reflects the
                // order at save time.
                xmlWriter.WriteAttributeString(XtndXmlFileIdText, XmlConvert.ToString(i));
                xmlWriter.WriteAttributeString(XtndXmlFileNameText, showFile.Filename);
                xmlWriter.WriteAttributeString(XtndXmlFilePathText, showFile.FileDirectory);
                await xmlWriter.WriteEndElementAsync().ConfigureAwait(false);
            }

            await xmlWriter.WriteEndElementAsync().ConfigureAwait(false);

            // Start Only file

            await xmlWriter.WriteStartElementAsync(null, XtndXmlStartFileHeader, null).ConfigureAwait(false);
            // A null StartFile writes empty attributes. The reader treats an empty name or path as
            // absent, so null survives a round trip.
            xmlWriter.WriteAttributeString(XtndXmlFileNameText, StartFile?.Filename);
            xmlWriter.WriteAttributeString(XtndXmlFilePathText, StartFile?.FileDirectory);
            await xmlWriter.WriteEndElementAsync().ConfigureAwait(false);

            // Filler file

            await xmlWriter.WriteStartElementAsync(null, XtndXmlFillerFileHeader, null).ConfigureAwait(false);
            xmlWriter.WriteAttributeString(XtndXmlFileNameText, FillerFile?.Filename);
            xmlWriter.WriteAttributeString(XtndXmlFilePathText, FillerFile?.FileDirectory);
            await xmlWriter.WriteEndElementAsync().ConfigureAwait(false);

            //----------------------------------------------------------------------------------------
            // Updated in version 2 shows us how additional cards work, which seems a bit redundant
            xmlWriter.WriteStartElement(XtndXmlMultiSDCardsHeader);
            // The reader ignores TotalCards; the card count comes from the Card elements
            // themselves.
            xmlWriter.WriteAttributeString(XtndXmlSDCardsMaxText, XmlConvert.ToString(Cards.Count));
            xmlWriter.WriteAttributeString(XtndXmlSDCardsSeqText, XmlConvert.ToString(CardOrdinal));

            for (var cardIndex = 0; cardIndex < Cards.Count; cardIndex++)
            {
                var card = Cards[cardIndex];

                xmlWriter.WriteStartElement(XtndXmlSDCardHeader);
                // Card and port IDs are one-based and become DirectorNumber and PortNumber on
                // read.
                xmlWriter.WriteAttributeString(XtndXmlSDCardCardId, XmlConvert.ToString(cardIndex + 1));

                xmlWriter.WriteStartElement(XtndXmlSDCardHeaderPorts);
                xmlWriter.WriteAttributeString(XtndXmlSDCardHeaderPortsQty, XmlConvert.ToString(card.Ports.Count));
                for (var portIndex = 0; portIndex < card.Ports.Count; portIndex++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var port = card.Ports[portIndex];

                    xmlWriter.WriteStartElement(XtndXmlSDCardPortTxt);
                    xmlWriter.WriteAttributeString("ID", XmlConvert.ToString(portIndex + 1));
                    // bool.ToString writes "True" or "False". The reader lowercases this before
                    // XmlConvert.ToBoolean, which accepts only lowercase forms.
                    xmlWriter.WriteAttributeString(XtndXmlSDCardPortIslink, (port.PortProtocol == PortProtocol.Link).ToString());
                    // A Link port writes the undefined network type. On read, IsLink true takes
                    // priority, so the port comes back as Link whatever NetType holds.
                    xmlWriter.WriteAttributeString(XtndXmlSDCardPortNetworkType, XmlConvert.ToString((int)GetNetType(port.PortProtocol)));
                    xmlWriter.WriteAttributeString(XtndXmlSDCardPortNetworkId, XmlConvert.ToString(port.SequenceNetwork));
                    xmlWriter.WriteAttributeString(XtndXmlSDCardPortNetworkSpeed, XmlConvert.ToString((int)port.PortSpeed));
                    xmlWriter.WriteAttributeString(XtndXmlSDCardPortComment, port.Comment);
                    await xmlWriter.WriteEndElementAsync();
                }
                await xmlWriter.WriteEndElementAsync().ConfigureAwait(false);

                // End of this card
                await xmlWriter.WriteEndElementAsync().ConfigureAwait(false);
            }


            // End of Multi-Card block
            await xmlWriter.WriteEndElementAsync().ConfigureAwait(false);

            // End of file
            await xmlWriter.WriteEndElementAsync().ConfigureAwait(false);
            //-----------------------------------------------------------------------------------------

        }

        public void UpdateCardId()
        {
            CardId = NewCardId();
        }

        private async Task LoadCardSet(XmlReader reader)
        {
            await reader.MoveToContentAsync().ConfigureAwait(false);
            var cardSequenceText = reader.GetAttribute(XtndXmlSDCardsSeqText);
            CardOrdinal = string.IsNullOrEmpty(cardSequenceText) ? 1 : XmlConvert.ToInt32(cardSequenceText);

            while (reader.ReadToFollowing(XtndXmlSDCardHeader))
            {
                // A Card element with a non-integer ID is skipped entirely, so Cards counts only
                // parsed cards.
                if (!int.TryParse(reader.GetAttribute(XtndXmlSDCardCardId), out var cardId)) continue;
                var thisCard = new Card();
                using var subtreeReader = reader.ReadSubtree();
                await subtreeReader.MoveToContentAsync().ConfigureAwait(false);
                while (subtreeReader.ReadToFollowing(XtndXmlSDCardPortTxt))
                {
                    var idText = subtreeReader.GetAttribute("ID");  /// Port ID inside the list
                    // A missing IsLink attribute is read as false.
                    var isLinkText = subtreeReader.GetAttribute(XtndXmlSDCardPortIslink) ?? "false";
                    var netType = subtreeReader.GetAttribute(XtndXmlSDCardPortNetworkType);  /// RALLEREX / ELOR / DMX
                    var netId = subtreeReader.GetAttribute(XtndXmlSDCardPortNetworkId);  /// usually 0
                    var speed = subtreeReader.GetAttribute(XtndXmlSDCardPortNetworkSpeed);  /// depends on network type
                    var comment = subtreeReader.GetAttribute(XtndXmlSDCardPortComment);

                    // Ports missing NetID or Speed, or with a non-integer ID or NetType, are
                    // skipped. A present but non-numeric NetID or Speed throws FormatException
                    // from XmlConvert.
                    if (netId != null && speed != null && int.TryParse(idText, out var portNumber) && int.TryParse(netType, out var netTypeVal))
                    {
                        var logicalLink = XmlConvert.ToBoolean(isLinkText.ToLowerInvariant());
                        var port = new DirectorPort
                        {
                            DirectorNumber = cardId,
                            PortNumber = portNumber,
                            PortProtocol = GetProtocol(logicalLink, netTypeVal),
                            SequenceNetwork = XmlConvert.ToInt32(netId),
                            PortSpeed = (RALLEREXNetworkSpeed)XmlConvert.ToInt32(speed),
                            Comment = comment ?? string.Empty
                        };

                        thisCard.Ports.Add(port);
                    }
                }

                Cards.Add(thisCard);
            }

            // The sequence number must point to a card that was actually parsed. Otherwise the
            // read fails and CanEdit stays false.
            if (CardOrdinal < 1 || CardOrdinal > Cards.Count)
            {
                throw new IndexOutOfRangeException("Invalid card number");
            }

            // CanEdit becomes true only when a card set block was parsed and validated.
            CanEdit = true;
        }

        private void ExtractScheduleBufferInformation(byte[] buffer)
        {
            if (buffer.Length != BinHeaderLen)
            {
                throw new ArgumentException("Invalid buffer length", nameof(buffer));
            }

            if (buffer[0] != 0x25)
            {
                throw new FileLoadException("Invalid file format code");
            }

            if (!Enum.IsDefined(typeof(SDPlayType), (int)buffer[1]))
            {
                throw new FileLoadException("Invalid Play Type");
            }

            PlayType = (SDPlayType)buffer[1];

            if (!Enum.IsDefined(typeof(SDScheduleType), (int)buffer[2]))
            {
                throw new FileLoadException("Invalid Schedule Type");
            }

            PlaySchedType = (SDScheduleType)buffer[2];

            if (!Enum.IsDefined(typeof(SDBetweenShows), (int)buffer[3]))
            {
                throw new FileLoadException("Invalid Between Show Option");
            }

            BetweenShowOpt = (SDBetweenShows)buffer[3];

            // Zero means interruptible, which mirrors the inverted write in BuildScheduleBuffer.
            Interruptable = buffer[5] == 0x00;
            // Byte 6 is a level, not flags. A value of 2 sets G3OrNewer, and 3 sets both G3OrNewer
            // and IsLinkable.
            G3OrNewer = buffer[6] >= 0x02;
            IsLinkable = buffer[6] >= 0x03;

            // Header port speeds are used only when the selected card came from XML with no ports.
            // Byte 4 low nibble is port 1 and high nibble is port 2; byte 7 low is port 3 and high
            // is port 4. The protocol stays at its default.
            var card = CardOrdinal >= 1 && CardOrdinal <= Cards.Count ? Cards[CardOrdinal - 1] : null;
            if (card != null && card.Ports.Count == 0)
            {
                card.Ports.Add(new DirectorPort { PortSpeed = (RALLEREXNetworkSpeed)MathUtils.NibbleLower(buffer[4]) });
                card.Ports.Add(new DirectorPort { PortSpeed = (RALLEREXNetworkSpeed)MathUtils.NibbleUpper(buffer[4]) });
                card.Ports.Add(new DirectorPort { PortSpeed = (RALLEREXNetworkSpeed)MathUtils.NibbleLower(buffer[7]) });
                card.Ports.Add(new DirectorPort { PortSpeed = (RALLEREXNetworkSpeed)MathUtils.NibbleUpper(buffer[7]) });
            }

            // Load any schedule definitions sent

            for (var i = 0; i <= 6; i++)
            {
                // Day i occupies four bytes from 8 + 4 * i: start hour, start minute, end hour,
                // end minute. Sunday uses bytes 8 to 11 and Saturday uses bytes 32 to 35.
                var start = DayBase + DaySize * i;
                schedule[i] = new ShowScheduleDef(MathUtils.BcdToInt(buffer[start]),
                                                  MathUtils.BcdToInt(buffer[start + 1]),
                                                  MathUtils.BcdToInt(buffer[start + 2]),
                                                  MathUtils.BcdToInt(buffer[start + 3]));
            }
        }

        private byte[] BuildScheduleBuffer(Card card)
        {
            var buffer = new byte[BinHeaderLen];

            var speeds = new ByteQueue();    // Port speeds, nibble-packed into 4 bytes
            var linkInfo = new ByteQueue();  // Port link info, one byte per port

            // Send the specified ports to the SD card; if none are specified then it inherits from
            // the DIP settings on the director (the original behavior)

            foreach (var port in card.Ports)
            {
                switch (port.PortProtocol)
                {
                    case PortProtocol.RALLEREX:
                        // Link ports enqueue nothing, so later ports move up a slot. For example,
                        // ports RALLEREX, Link, DMX fill speed and link slots 1 and 2 with RALLEREX and DMX.
                        // Only the first four queued ports are ever written.
                        speeds.Enqueue((byte)port.PortSpeed);
                        linkInfo.Enqueue(0x01);
                        break;
                    case PortProtocol.ELOR:
                        speeds.Enqueue((byte)port.PortSpeed);
                        linkInfo.Enqueue(0x02);
                        break;
                    case PortProtocol.DMX:
                        // DMX ports always write speed 5, whatever PortSpeed holds.
                        speeds.Enqueue(0x05);
                        linkInfo.Enqueue(0x03);
                        break;
                    case PortProtocol.Link:
                        // Director 4 does not support link mode 
                        break;
                    default:
                        speeds.Enqueue(0x00);
                        linkInfo.Enqueue(0x00);
                        break;
                }
            }

            buffer[0] = 0x25;  /// Always 0x25

            /// byte 1 (ignored sometimes)
            ///
            /// PLAY_FILE is 0 (fire demo on correct day / start of day)
            /// PLAY_NEW_FILE is 1 (always play onboard file but require correct day for Board 1
            /// LOOP is 2 (always play, auto-builds playlist, will need playlist file for filler file settings)
            /// CHANGES_ONLY is 3 - sets led to green flash until change
            /// RESERVED is 4 (special mode for RALLEREX only)
            /// RESERVED is 5 (special mode for RALLEREX only)
            /// PLAY_LIST is 99 (play save list - never seems to be the right option here)

            buffer[1] = (byte)PlayType;

            /// byte 2
            /// ALWAYS is 0 (play as soon as possible)
            /// FIRST is 1 (ignores subsequent playing times)
            /// LAST is 2 (ignores later playing times)
            /// EVERY is 3 (ignores ending times)

            buffer[2] = (byte)PlaySchedType;

            /// byte 3
            /// NEVER is 0
            /// ALWAYS is 1
            /// PLAY_FILLER is 2
            /// FIRST_OCCURRENCE is 3

            buffer[3] = (byte)BetweenShowOpt;
            buffer[5] = (byte)(Interruptable ? 0x00 : 0x01);

            if (IsLinkable)
            {
                // IsLinkable overrides G3OrNewer, and the reader treats 3 as implying both.
                buffer[6] = 0x03;
            }
            else
            {
                buffer[6] = G3OrNewer ? (byte)0x02 : (byte)0x01;
            }

            // Writes 32-bits of port speed cap definitions

            buffer[4] = speeds.GetNibblePair();
            // This must run after buffer[4]. Both calls drain the same queue, so swapping them
            // swaps the port pairs.
            buffer[7] = speeds.GetNibblePair();

            // Write daily start/end times

            for (var i = 0; i < TimeConstants.DaysPerWeek; i++)
            {
                var start = DayBase + DaySize * i;
                var curSchedule = schedule[i];
                // A day with no schedule leaves its four bytes at zero.
                if (curSchedule == null) continue;
                // TimeSpan keeps only the hour part below a day, so an end hour of 24 is saved as
                // hour 0.
                buffer[start] = MathUtils.ByteToBcd(curSchedule.StartTime.Hours);
                buffer[start + 1] = MathUtils.ByteToBcd(curSchedule.StartTime.Minutes);
                buffer[start + 2] = MathUtils.ByteToBcd(curSchedule.EndTime.Hours);
                buffer[start + 3] = MathUtils.ByteToBcd(curSchedule.EndTime.Minutes);
            }

            // Writes 32-bits of logical network mapping
            // logical network info (array only ever has four values)

            buffer[0x25] = linkInfo.GetNextValue();
            buffer[0x26] = linkInfo.GetNextValue();
            buffer[0x27] = linkInfo.GetNextValue();
            buffer[0x28] = linkInfo.GetNextValue();

            // Card Sync Info

            /// NONE is 0x00, use for a single SD card
            /// BROADCAST is 0x01; broadcast a time when playing starts
            /// FOLLOW is 0x02, use for all other SD cards

            if (Cards.Count <= 1)
            {
                // Sync byte: a single card gets 0x00, the first card of a set gets 0x01, and all
                // other cards get 0x02. With three cards, card 0 gets 0x01 and cards 1 and 2 get
                // 0x02. With ExternalSync set, every card of a set gets 0x02.
                buffer[0x29] = 0x00;
            }
            else if (IsFirstCard && !ExternalSync)
            {
                buffer[0x29] = 0x01;
            }
            else
            {
                buffer[0x29] = 0x02;
            }

            return buffer;
        }

        public ShowScheduleDef? GetSchedule(DayOfWeek dayOfWeek)
        {
            var offset = (int)dayOfWeek;
            // Defined DayOfWeek values are 0 to 6, so only cast values of 7 or more reach this
            // check.
            if (offset >= schedule.Length)
            {
                return null;
            }

            return schedule[offset];
        }

        public void SetSchedule(DayOfWeek dayOfWeek, int startHour, int startMinute, int endHour, int endMinute)
        {
            var offset = (int)dayOfWeek;
            if (offset >= schedule.Length)
            {
                return;
            }
            // TimeSpan carries overflowing minutes into hours, so (18, 75) is stored as 19:15
            // instead of being rejected.
            schedule[offset] = new ShowScheduleDef(startHour, startMinute, endHour, endMinute);
        }

        private static PortProtocol GetProtocol(bool isLink, int netType)
        {
            if (isLink)
            {
                return PortProtocol.Link;
            }

            // Types 8 and 9 both map to ELOR. Any other value gives None, which the save writes as
            // zero speed and zero link info.
            return netType switch
            {
                1 => PortProtocol.RALLEREX,
                8 => PortProtocol.ELOR,
                9 => PortProtocol.ELOR,
                7 => PortProtocol.DMX,
                _ => PortProtocol.None
            };
        }

        private static LoaderRALLEREXOrDMX GetNetType(PortProtocol protocol)
        {
            return protocol switch
            {
                PortProtocol.RALLEREX => LoaderRALLEREXOrDMX.LoaderNetworkIsRALLEREX,
                PortProtocol.ELOR => LoaderRALLEREXOrDMX.LoaderNetworkIsEnhancedRALLEREX,
                PortProtocol.DMX => LoaderRALLEREXOrDMX.LoaderNetworkIsDMX,
                _ => LoaderRALLEREXOrDMX.LoaderNetworkUndefined,
            };
        }

        /// <summary>
        /// This gives 32 uppercase hex characters with no hyphens.
        /// </summary>
        private static string NewCardId() => Guid.NewGuid().ToString("N").ToUpperInvariant();

        public class ShowScheduleDef
        {
            public ShowScheduleDef(int startHour, int startMinute, int endHour, int endMinute)
            {
                StartTime = new TimeSpan(startHour, startMinute, 0);
                EndTime = new TimeSpan(endHour, endMinute, 0);
            }

            public TimeSpan StartTime { get; }
            public TimeSpan EndTime { get; }
        }

        public class Card
        {
            public List<DirectorPort> Ports { get; } = new List<DirectorPort>();
        }

        class ByteQueue : Queue<byte>
        {
            /// <summary>
            /// An empty queue yields zero, which pads unused slots when fewer than four ports were
            /// queued.
            /// </summary>
            public byte GetNextValue() => Count > 0 ? Dequeue() : (byte)0;

            public byte GetNibblePair()
            {
                var low = GetNextValue() & 0x0F;
                var high = GetNextValue() & 0x0F;
                // The first dequeued value goes in the low nibble, so speeds 3 then 4 give 0x43.
                // Values above 15 keep only their low four bits.
                return (byte)(high << 4 | low);
            }
        }
    }

    public class SDSequenceFile
    {
        public SDSequenceFile(int fileIndex, string name, string path)
        {
            OriginalFileIndex = fileIndex;
            Filename = name;
            FileDirectory = path;
            Filepath = Path.Combine(FileDirectory, Filename);
        }

        public SDSequenceFile(string filepath)
        {
            Filepath = filepath;
            // A card built from a full path always has OriginalFileIndex 0.
            FileDirectory = Path.GetDirectoryName(filepath) ?? string.Empty;
            Filename = Path.GetFileName(filepath);
        }

        public string Filepath { get; }
        public int OriginalFileIndex { get; }
        public string Filename { get; }
        public string FileDirectory { get; }

        public bool LoadFromComputer { get; init; }
        public string LoadDescription => LoadFromComputer ? "computer" : "card";
        public object? Meta { get; init; }

        /// <summary>
        /// The display is one-based and two digits, so index 0 shows as "01 name".
        /// </summary>
        public override string ToString() => $"{(OriginalFileIndex + 1):D2} {Filename}";

    }
}
