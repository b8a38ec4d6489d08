/*
 * Decrypts, parses and applies license documents into the public fields of InfoSerializer. Every
 * byte-based loader copies its input into a MemoryStream, decrypts it with
 * CryptoFileService.DecryptStream, rewinds a stream over the plain bytes and builds a
 * LicenseDocument from it. ReadDocument then fills six string fields from the root element, and
 * the file loaders resolve those strings against the file's folder. DecodeAndVerify instead runs
 * ApplyDocument on a child element, which fills the licensing fields; in signed mode it first
 * checks an embedded payload against another instance's key store, and a failure clears and
 * replaces this instance's KeyStore. The structs at the end describe fixed-size native records
 * that use the default sequential layout.
 */
namespace HardwareFingerprinting
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal sealed partial class CryptoFileService
    {
        internal sealed partial class InfoSerializer
        {
            /// <summary>
            /// These fields are written by ApplyDocument (flags, numbers, keys, Document,
            /// Attributes) or ReadDocument (the trailing strings) and are read directly by callers.
            /// A field keeps its previous value when the method that would set it throws first.
            /// </summary>
            public bool IsFontLocked;
            public DateTime ExpiryDate;
            /// <summary>
            /// Created eagerly so ApplyDocument can call LoadKeys on it. The verification paths
            /// clear its keys and swap in a fresh DataSource when decoding or signature checking
            /// fails.
            /// </summary>
            public DataSource KeyStore = new DataSource();
            public bool IsExpired;
            public bool AllowOffline;
            public bool IsVerified;
            public bool AllowExtension;
            public bool EnableTrialMode;
            public bool IsLifetime;
            public LicenseEnums.ControlAnchor Alignment;
            public int LicenseCount;
            public bool IsBlocked;
            public bool IsItalic;
            /// <summary>
            /// ApplyDocument takes this from a Base64 attribute when IsItalic is false, and
            /// otherwise from the key exported by a new DataSource.
            /// </summary>
            public byte[] KeyData;
            public bool JKNEC4SXyS;
            public int MaxUsers;
            public int MaxActivations;
            public string ActivationCode;
            /// <summary>
            /// Null unless ApplyDocument finds the embedded attribute and decodes its three-digit
            /// decimal byte text into a document.
            /// </summary>
            public LicenseDocument Document;
            /// <summary>
            /// Rebuilt on each ApplyDocument from a '|' separated list of alternating keys and
            /// values.
            /// </summary>
            public System.Collections.Hashtable Attributes = new System.Collections.Hashtable();
            /// <summary>
            /// Holds the o argument of the last DecodeAndVerify call that reached its end. After
            /// the signed path it is true whether or not the signature matched; after the unsigned
            /// path it is false.
            /// </summary>
            public bool Ifld8hJ4S4;
            /// <summary>
            /// The string fields start empty, and ReadDocument turns a missing attribute into an
            /// empty string, so the loaders' Length checks always see a non-null value.
            /// </summary>
            public string Description = "";
            public string CachePath = "";
            public string furdAu8J0I = "";
            public string ArchivePath = "";
            public string bnAdvlWarg = "";
            public string ClientVersion = "";

            /// <summary>Sets the six paths from the root element's attributes of the same names.</summary>
            public void ReadDocument(LicenseDocument document)
            {
                var root = document.GetRoot();

                // nameof ties each attribute name to the field name, so renaming a field also
                // changes the attribute that is read.
                Description = root.GetAttribute(nameof(Description)) ?? "";
                CachePath = root.GetAttribute(nameof(CachePath)) ?? "";
                furdAu8J0I = root.GetAttribute(nameof(furdAu8J0I)) ?? "";
                ArchivePath = root.GetAttribute(nameof(ArchivePath)) ?? "";
                bnAdvlWarg = root.GetAttribute(nameof(bnAdvlWarg)) ?? "";
                ClientVersion = root.GetAttribute(nameof(ClientVersion)) ?? "";
            }

            /// <summary>The path resolved against the folder of the file; an absolute path stays.</summary>
            public string ResolvePath(string file, string path)
            {
                // For example, file "dir\lic.dat" with path "data\x" gives "<full path of
                // dir>\data\x". Path.Combine returns path unchanged when path is rooted.
                return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), path);
            }

            /// <summary>
            /// Applies the licensing fields from one child of the root, each in its own try block.
            /// A missing or unparsable attribute yields that field's default, so a bad value cannot
            /// stop the later fields. The exceptions are LoadKeys and, when IsItalic is false, the
            /// KeyData decode: both sit outside any try, so their exceptions leave the method with
            /// the later fields untouched.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ApplyDocument(LicenseDocument e)
            {
                // If the child is absent, o is null. The try blocks then fall into their catch
                // defaults, but the LoadKeys call below throws.
                LicenseNode o =
                    e.GetRoot().FindChild(ResourceTable.StringTable.GetString(11852));
                try
                {
                    // Only a non-empty value is parsed. Absent or empty text leaves IsFontLocked
                    // as it was, unlike the other flags, which take a default.
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(9850)) != null &&
                        o.GetAttribute(ResourceTable.StringTable.GetString(9850)).Length > 0)
                    {
                        // bool.Parse accepts "true" or "false" in any case, with surrounding
                        // whitespace. Anything else throws FormatException, and the catch sets
                        // false.
                        IsFontLocked = bool.Parse(
                            o.GetAttribute(ResourceTable.StringTable.GetString(9850)));
                    }
                }
                catch
                {
                    IsFontLocked = false;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(9892)) != null)
                    {
                        // The value is read as fixed-width digits: characters 0 to 3 give the
                        // year, 4 and 5 the month, 6 and 7 the day. Text shorter than eight
                        // characters, non-digits or an impossible date throws, and the empty catch
                        // leaves ExpiryDate unchanged.
                        var w =
                            o.GetAttribute(ResourceTable.StringTable.GetString(9892)).Substring(0, 4);
                        var x =
                            o.GetAttribute(ResourceTable.StringTable.GetString(9892)).Substring(4, 2);
                        var y =
                            o.GetAttribute(ResourceTable.StringTable.GetString(9892)).Substring(6, 2);

                        ExpiryDate = new DateTime(Convert.ToInt32(w), Convert.ToInt32(x), Convert.ToInt32(y));
                    }
                }
                catch
                {
                }

                // Unlike its neighbours, this call is not guarded. An exception here propagates to
                // the caller before any flag below is set.
                KeyStore.LoadKeys(
                    o.GetAttribute(ResourceTable.StringTable.GetString(8676)));

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(10904)) != null)
                    {
                        // This block is the pattern for the remaining flags: an absent attribute
                        // and an unparsable one both give the same default, here false.
                        IsExpired =
                            bool.Parse(o.GetAttribute(ResourceTable.StringTable.GetString(10904)));
                    }
                    else
                    {
                        IsExpired = false;
                    }
                }
                catch
                {
                    IsExpired = false;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(9694)) != null)
                    {
                        AllowOffline =
                            bool.Parse(o.GetAttribute(ResourceTable.StringTable.GetString(9694)));
                    }
                    else
                    {
                        AllowOffline = false;
                    }
                }
                catch
                {
                    AllowOffline = false;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(9732)) != null)
                    {
                        IsVerified =
                            bool.Parse(o.GetAttribute(ResourceTable.StringTable.GetString(9732)));
                    }
                    else
                    {
                        // IsVerified defaults to true when absent or malformed, as do
                        // AllowExtension, EnableTrialMode and IsItalic below.
                        IsVerified = true;
                    }
                }
                catch
                {
                    IsVerified = true;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(9770)) != null)
                    {
                        AllowExtension =
                            bool.Parse(o.GetAttribute(ResourceTable.StringTable.GetString(9770)));
                    }
                    else
                    {
                        AllowExtension = true;
                    }
                }
                catch
                {
                    AllowExtension = true;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(9812)) != null)
                    {
                        EnableTrialMode =
                            bool.Parse(o.GetAttribute(ResourceTable.StringTable.GetString(9812)));
                    }
                    else
                    {
                        EnableTrialMode = true;
                    }
                }
                catch
                {
                    EnableTrialMode = true;
                }


                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(10954)) != null)
                    {
                        IsLifetime =
                            bool.Parse(o.GetAttribute(ResourceTable.StringTable.GetString(10954)));
                    }
                    else
                    {
                        IsLifetime = false;
                    }
                }
                catch
                {
                    IsLifetime = false;
                }


                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(11008)) != null)
                    {
                        // Enum.Parse matches a member name case-sensitively, or takes numeric
                        // text. Numeric text outside the defined members still parses to that
                        // number rather than failing.
                        Alignment =
                            (LicenseEnums.ControlAnchor)Enum.Parse(
                                typeof(LicenseEnums.ControlAnchor),
                                o.GetAttribute(ResourceTable.StringTable.GetString(11008)));
                    }
                    else
                    {
                        Alignment = LicenseEnums.ControlAnchor.Trial_Days;
                    }
                }
                catch
                {
                    Alignment = LicenseEnums.ControlAnchor.Trial_Days;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(11058)) != null)
                    {
                        // Convert.ToInt32 throws on non-numeric text or values beyond the int
                        // range, and the catch then gives 1, the same as when the attribute is
                        // absent.
                        LicenseCount =
                            Convert.ToInt32(o.GetAttribute(ResourceTable.StringTable.GetString(11058)));
                    }
                    else
                    {
                        LicenseCount = 1;
                    }
                }
                catch
                {
                    LicenseCount = 1;
                }


                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(10690)) != null)
                    {
                        IsBlocked =
                            bool.Parse(
                                o.GetAttribute(ResourceTable.StringTable.GetString(10690)));
                    }
                    else
                    {
                        IsBlocked = false;
                    }
                }
                catch
                {
                    IsBlocked = false;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(10752)) != null)
                    {
                        IsItalic =
                            bool.Parse(
                                o.GetAttribute(ResourceTable.StringTable.GetString(10752)));
                    }
                    else
                    {
                        IsItalic = true;
                    }
                }
                catch
                {
                    IsItalic = true;
                }

                // This depends on IsItalic having just been parsed, so the two blocks must keep
                // this order.
                if (!IsItalic)
                {
                    // A missing attribute passes null to FromBase64String, and malformed Base64
                    // throws. Both escape ApplyDocument because there is no try here.
                    KeyData =
                        Convert.FromBase64String(
                            o.GetAttribute(ResourceTable.StringTable.GetString(11888)));
                }
                else
                {
                    KeyData = new DataSource().ExportKey();
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(10824)) != null)
                    {
                        JKNEC4SXyS =
                            bool.Parse(
                                o.GetAttribute(ResourceTable.StringTable.GetString(10824)));
                    }
                    else
                    {
                        JKNEC4SXyS = false;
                    }
                }
                catch
                {
                    JKNEC4SXyS = false;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(10380)) != null)
                    {
                        MaxUsers =
                            Convert.ToInt32(
                                o.GetAttribute(ResourceTable.StringTable.GetString(10380)));
                    }
                    else
                    {
                        MaxUsers = 1;
                    }
                }
                catch
                {
                    MaxUsers = 1;
                }

                try
                {
                    if (o.GetAttribute(ResourceTable.StringTable.GetString(10428)) != null)
                    {
                        MaxActivations =
                            Convert.ToInt32(
                                o.GetAttribute(ResourceTable.StringTable.GetString(10428)));
                    }
                    else
                    {
                        MaxActivations = 5;
                    }
                }
                catch
                {
                    MaxActivations = 5;
                }

                try
                {
                    // The catch only runs when the lookup throws. Otherwise ActivationCode takes
                    // whatever GetAttribute returns.
                    ActivationCode =
                        o.GetAttribute(ResourceTable.StringTable.GetString(11808));
                }
                catch
                {
                    ActivationCode = "";
                }

                try
                {
                    // Reset first, so a decode failure below leaves Document null instead of
                    // holding the previous document.
                    Document = null;

                    if (o.GetAttribute(ResourceTable.StringTable.GetString(11936)) != null)
                    {
                        var z = o.GetAttribute(ResourceTable.StringTable.GetString(11936));

                        // Each byte is written as three decimal digits, so "072101" gives the two
                        // bytes 72 and 101. Integer division drops one or two trailing characters.
                        var aa = new byte[z.Length / 3];

                        int ab;
                        string ac;

                        for (ab = 0; ab < aa.Length; ab++)
                        {
                            ac = z.Substring(ab * 3, 3);
                            // Convert.ToByte throws for groups above 255 or with non-digit
                            // characters, and the catch leaves Document null.
                            aa[ab] = Convert.ToByte(ac);
                        }

                        var ad = new MemoryStream();

                        ad.Write(aa, 0, aa.Length);
                        // Rewound so the LicenseDocument constructor reads the bytes from the
                        // start.
                        ad.Position = 0;

                        Document = new LicenseDocument(ad);
                    }
                }
                catch
                {
                }

                try
                {
                    // Cleared before parsing, so a missing attribute or early failure leaves no
                    // entries from a previous call.
                    Attributes.Clear();

                    var ae =
                        o.GetAttribute(ResourceTable.StringTable.GetString(8890));

                    var az = ae;
                    string[] af;
                    int ag;

                    af = az.Split('|');
                    // Elements pair up as key then value, and a trailing odd element is ignored:
                    // "a|1|b|2|c" stores a→1 and b→2. A null attribute makes Split throw, which
                    // leaves Attributes empty.
                    for (ag = 0; ag < af.Length / 2; ag++)
                    {
                        // The same two replacements are applied in the same order to both key and
                        // value. Hashtable.Add throws on a duplicate key, so pairs before it stay
                        // and the rest are dropped by the catch.
                        Attributes.Add(
                            af[ag * 2].Replace(ResourceTable.StringTable.GetString(8846),
                                ResourceTable.StringTable.GetString(8840)).Replace(
                                ResourceTable.StringTable.GetString(8862),
                                ResourceTable.StringTable.GetString(2294)),
                            af[ag * 2 + 1].Replace(ResourceTable.StringTable.GetString(8846),
                                ResourceTable.StringTable.GetString(8840)).Replace(
                                ResourceTable.StringTable.GetString(8862),
                                ResourceTable.StringTable.GetString(2294)));
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Decrypts a byte array into a document and reads only the six root string fields.
            /// Paths are left unresolved because there is no file to resolve against.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ImportBytes(byte[] data)
            {
                var encrypted = new MemoryStream();

                encrypted.Write(data, 0, data.Length);

                var service = new CryptoFileService();
                // The second argument is passed as true in every decrypt call here.
                var plain = service.DecryptStream(encrypted, true);
                var plainStream = new MemoryStream(plain.Length);

                plainStream.Position = 0;
                plainStream.Write(plain, 0, plain.Length);

                plainStream.Position = 0;
                var document = new LicenseDocument(plainStream);

                plainStream.Close();

                ReadDocument(document);
            }

            /// <summary>
            /// Reads an encrypted file whole, decrypts it, reads the root strings, and then makes
            /// each non-empty path absolute relative to the file's own folder.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void LoadFromFile(string file)
            {
                // FileMode.Open throws if the file does not exist, and no catch is present here,
                // so the exception reaches the caller.
                var stream = new FileStream(file, FileMode.Open, FileAccess.Read);

                stream.Position = 0;
                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                stream.Close();

                var encrypted = new MemoryStream();

                encrypted.Write(data, 0, data.Length);

                var service = new CryptoFileService();
                var plain = service.DecryptStream(encrypted, true);
                var plainStream = new MemoryStream(plain.Length);

                plainStream.Position = 0;
                plainStream.Write(plain, 0, plain.Length);

                plainStream.Position = 0;
                var document = new LicenseDocument(plainStream);

                plainStream.Close();

                ReadDocument(document);

                // Resolution is skipped for empty strings, so an unset field stays empty instead
                // of becoming the folder path.
                if (Description.Length > 0)
                {
                    Description = ResolvePath(file, Description);
                }

                if (CachePath.Length > 0)
                {
                    CachePath = ResolvePath(file, CachePath);
                }

                if (furdAu8J0I.Length > 0)
                {
                    furdAu8J0I = ResolvePath(file, furdAu8J0I);
                }

                if (ArchivePath.Length > 0)
                {
                    ArchivePath = ResolvePath(file, ArchivePath);
                }

                if (bnAdvlWarg.Length > 0)
                {
                    bnAdvlWarg = ResolvePath(file, bnAdvlWarg);
                }

                if (ClientVersion.Length > 0)
                {
                    ClientVersion = ResolvePath(file, ClientVersion);
                }
            }

            /// <summary>
            /// Follows exactly the same decrypt-then-ReadDocument steps as ImportBytes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ParseBytes(byte[] data)
            {
                var encrypted = new MemoryStream();

                encrypted.Write(data, 0, data.Length);

                var service = new CryptoFileService();
                var plain = service.DecryptStream(encrypted, true);
                var plainStream = new MemoryStream(plain.Length);

                plainStream.Position = 0;
                plainStream.Write(plain, 0, plain.Length);

                plainStream.Position = 0;
                var document = new LicenseDocument(plainStream);

                plainStream.Close();

                ReadDocument(document);
            }

            /// <summary>
            /// With o true, e is a signed envelope. It is decrypted, its Base64 payload and
            /// signature are read, the signature is checked with w's keys, and on success this
            /// method recurses with o false on the payload. With o false, e is decrypted and
            /// applied directly with no signature check. Exceptions are not caught here;
            /// VerifyBytes and ReadFileAndVerify add that handling.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void DecodeAndVerify(byte[] e, bool o, InfoSerializer w)
            {
                if (o)
                {
                    var x = new MemoryStream();

                    x.Write(e, 0, e.Length);

                    var y = new CryptoFileService();
                    var z = y.DecryptStream(x, true);
                    var aa = new MemoryStream(z.Length);

                    aa.Position = 0;
                    aa.Write(z, 0, z.Length);

                    aa.Position = 0;
                    var ab = new LicenseDocument(aa);

                    aa.Close();

                    // A missing element or attribute throws here, before any field is changed.
                    var ac =
                        ab.GetRoot()
                            .FindChild(ResourceTable.StringTable.GetString(11976));

                    var ad =
                        Convert.FromBase64String(
                            ac.GetAttribute(ResourceTable.StringTable.GetString(12024)));
                    var ae =
                        Convert.FromBase64String(
                            ac.GetAttribute(ResourceTable.StringTable.GetString(12054)));

                    // Keys come from w, while fields are written to this instance, so w may be
                    // this or another loaded instance.
                    if (DataSource.VerifySignature(w.KeyStore.GetKeys(), ad, ae))
                    {
                        // The inner call applies the payload to this instance and sets Ifld8hJ4S4
                        // to false; the assignment after this branch then sets it back to true.
                        DecodeAndVerify(ad, false, w);
                    }
                    else
                    {
                        // On a failed signature only the key store is reset. The other licensing
                        // fields keep their earlier values.
                        if (KeyStore != null && KeyStore.GetKeys() != null)
                        {
                            KeyStore.GetKeys().Clear();
                        }

                        KeyStore = new DataSource();
                    }

                    Ifld8hJ4S4 = o;

                    return;
                }

                var af = new MemoryStream();

                af.Write(e, 0, e.Length);

                var ag = new CryptoFileService();
                var ah = ag.DecryptStream(af, true);
                var ai = new MemoryStream(ah.Length);

                ai.Position = 0;
                ai.Write(ah, 0, ah.Length);

                ai.Position = 0;
                var aj = new LicenseDocument(ai);

                ai.Close();

                // ApplyDocument may throw from its unguarded steps. In that case Ifld8hJ4S4 is not
                // updated.
                ApplyDocument(aj);
                Ifld8hJ4S4 = o;
            }

            /// <summary>
            /// Decrypts and parses without reading any fields, and returns the document. The
            /// plain-byte stream is not closed here.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public LicenseDocument DecodeDocument(byte[] data)
            {
                var encrypted = new MemoryStream();

                encrypted.Write(data, 0, data.Length);

                var service = new CryptoFileService();
                var plain = service.DecryptStream(encrypted, true);
                var plainStream = new MemoryStream(plain.Length);

                plainStream.Position = 0;
                plainStream.Write(plain, 0, plain.Length);

                plainStream.Position = 0;
                var document = new LicenseDocument(plainStream);

                return document;
            }

            /// <summary>
            /// Reads the file whole and passes it to DecodeAndVerify. Any exception, from a missing
            /// file through decryption to a missing envelope element, ends in the key store reset
            /// below, while fields already written by ApplyDocument stay.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ReadFileAndVerify(string e, bool o, InfoSerializer w)
            {
                try
                {
                    var x = new FileStream(e, FileMode.Open, FileAccess.Read);

                    x.Position = 0;
                    var y = new byte[x.Length];
                    x.Read(y, 0, y.Length);
                    x.Close();

                    DecodeAndVerify(y, o, w);
                }
                catch
                {
                    // The old keys are cleared before the store is replaced, so anything else
                    // holding that key collection also sees it empty.
                    if (KeyStore != null && KeyStore.GetKeys() != null)
                    {
                        KeyStore.GetKeys().Clear();
                    }

                    KeyStore = new DataSource();
                }
            }

            /// <summary>
            /// The byte-array counterpart of ReadFileAndVerify, with the same reset of KeyStore on
            /// any exception.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void VerifyBytes(byte[] e, bool o, InfoSerializer w)
            {
                try
                {
                    DecodeAndVerify(e, o, w);
                }
                catch
                {
                    if (KeyStore != null && KeyStore.GetKeys() != null)
                    {
                        KeyStore.GetKeys().Clear();
                    }

                    KeyStore = new DataSource();
                }
            }

            /// <summary>
            /// Reads the whole file and hands the bytes to DecodeDocument, so the file must hold
            /// encrypted content.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public LicenseDocument ReadDocumentFile(string file)
            {
                var stream = new FileStream(file, FileMode.Open, FileAccess.Read);

                stream.Position = 0;
                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                stream.Close();

                return DecodeDocument(data);
            }

            /// <summary>
            /// Opens an unencrypted document by path, with no decryption, then resolves the
            /// non-empty strings against the file's folder, as LoadFromFile does.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void LoadFromPlainFile(string file)
            {
                ReadDocument(new LicenseDocument(file));

                if (Description.Length > 0)
                {
                    Description = ResolvePath(file, Description);
                }

                if (CachePath.Length > 0)
                {
                    CachePath = ResolvePath(file, CachePath);
                }

                if (furdAu8J0I.Length > 0)
                {
                    furdAu8J0I = ResolvePath(file, furdAu8J0I);
                }

                if (ArchivePath.Length > 0)
                {
                    ArchivePath = ResolvePath(file, ArchivePath);
                }

                if (bnAdvlWarg.Length > 0)
                {
                    bnAdvlWarg = ResolvePath(file, bnAdvlWarg);
                }

                if (ClientVersion.Length > 0)
                {
                    ClientVersion = ResolvePath(file, ClientVersion);
                }
            }
        }

        /// <summary>
        /// Struct fields use the default sequential layout, so field order and types set the native
        /// size and offsets and must not be rearranged.
        /// </summary>
        internal struct NativeRecord
        {
            public nint Handle;
            /// <summary>
            /// Each name is stored inline in the record, not as a pointer.
            /// </summary>
            public ShortNativeName Primary;
            public ShortNativeName Secondary;
            public int Flags;
        }

        /// <summary>
        /// Under the default Ansi character set, each ByValTStr field occupies SizeConst bytes
        /// inline, and one of them is kept for the terminator, so FileName holds at most 259
        /// characters.
        /// </summary>
        internal struct NativeAdapterInfo
        {
            public nint Handle;
            public int Size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string FileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            public string Description;
            public uint Attributes;
            /// <summary>
            /// Marshaled as an inline block of eight bytes, not as a pointer to an array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Reserved;
            public int Kind;
            public uint Created;
            public uint Modified;
            public nint Owner;
            public NativeRecord OuterBounds;
            public NativeRecord InnerBounds;
            public NativeRecord ClipBounds;
            /// <summary>
            /// bool marshals by default as a four-byte BOOL, which affects the offsets of every
            /// field after it.
            /// </summary>
            public bool IsActive;
            public NativeRecord AlternateBounds;
            public NativeRecord Padding;
            public int Width;
            public int Height;
        }

        /// <summary>
        /// Under the Ansi default, this is a fixed 16-byte inline text field, holding up to 15
        /// characters plus the terminator.
        /// </summary>
        internal struct ShortNativeName
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Text;
        }

        private struct HandlePair
        {
            public NativePoint Left;
            public NativeSize Right;
            public nint Token;
        }

        /// <summary>
        /// A field-less struct still has a marshaled size of one byte, so these empty structs take
        /// up space in the structs that contain them.
        /// </summary>
        private struct NativePoint
        {
        }

        private struct NativeSize
        {
        }

        private struct NativeMetadata
        {
        }

        /// <summary>
        /// Under the Ansi default, each char field marshals as a single byte, not two.
        /// </summary>
        private struct NativeHeader
        {
            public uint Generation;
            public uint Revision;
            public char Separator;
            public char Marker;
            public byte Category;
            public byte Version;
            public uint Checksum;
            public uint Offset;
            public uint Length;
            public uint Capacity;
            public NativeMetadata Descriptor;
            public uint Index;
            public nint Pointer;
        }
    }
}
