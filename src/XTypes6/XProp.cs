/*
 * Wraps one property of an image held by the native core by pairing an image wrapper with a
 * property wrapper. It turns that property into strings, numbers, relevance ratings, timestamps,
 * streams and WPF bitmaps. Most readers return an empty or zero value when no property wrapper is
 * held, while GetId, ToIStream and ToStream throw ApplicationException instead. The text readers
 * call XCoreWrapper.GetPropString. The bitmap properties go through CreateBitmapSource, which asks
 * GfxFmt.CreatePicture first and can fall back to decoding the raw stream. Both bitmap properties
 * keep a one-shot cache that alternates between building a bitmap and handing it back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using XLib6;
using XryCore;
using XryCoreClr;

namespace XTypes6
{
    public class XProp
    {
        /// <summary>
        /// Leaves both wrappers null, so readers give empty or zero values and GetId, ToIStream and
        /// ToStream throw.
        /// </summary>
        public XProp()
        {
        }

        internal XProp(XryImageWrapper img, XryPropWrapper prop, XPROPID Id)
        {
            _image = img;
            _prop = prop;
        }

        internal XProp(XryImageWrapper img, XryPropWrapper prop)
        {
            _image = img;
            _prop = prop;
        }

        /// <summary>
        /// One-line preview of the text: each Environment.NewLine becomes a space, then anything
        /// past 600 characters is dropped, so a 1000-character value comes back as its first 600.
        /// </summary>
        public virtual string ShortText
        {
            get
            {
                if (_prop == null) return string.Empty;
                string propString = string.Empty;
                XCoreWrapper.GetPropString(_image, _prop, ref propString);
                propString = propString.Replace(System.Environment.NewLine, " ");
                if (propString.Length > 600) propString = propString.Substring(0, 600);
                return propString;
            }
        }

        /// <summary>
        /// Reads a leading number from the text and scales it by a unit found in the text; any
        /// failure, including text that does not start with a digit, yields 0.
        /// </summary>
        public virtual long ToNumber
        {
            get
            {
                if (_prop != null)
                {
                    string propString = string.Empty;
                    XCoreWrapper.GetPropString(_image, _prop, ref propString);

                    try
                    {
                        // Only the part before the first '/' counts, so "12.5 MB/20 MB" becomes
                        // "12.5 MB".
                        if (propString.Contains("/"))
                        {
                            propString = propString.Substring(0, propString.IndexOf('/'));
                        }
                        // The unit checks run in order and later ones win, so text holding both KB
                        // and GB scales by 1073741824.
                        long factor = 1;
                        if (propString.Contains("KB")) factor = 1024;
                        if (propString.Contains("MB")) factor = 1048576;
                        if (propString.Contains("GB")) factor = 1073741824;

                        int len = propString.Length;
                        string realNumber = string.Empty;
                        bool parsedPoint = false;

                        // Collects leading digits and at most one point: from "12.5 MB" it keeps
                        // "12.5", from "1.2.3" only "1.2". An empty result makes double.Parse
                        // throw, and the catch then returns 0.
                        for (int i = 0; i < len; i++)
                        {
                            char tmpChar = propString[i];
                            if (!char.IsDigit(tmpChar) && (tmpChar != '.' || parsedPoint)) break;
                            realNumber += tmpChar;
                            if (tmpChar == '.') parsedPoint = true;
                        }
                        propString = realNumber;

                        // Invariant culture keeps '.' as the decimal point whatever the current
                        // culture. For example, 12.5 times 1048576 gives 13107200, and the cast
                        // drops any fraction, so "0.3 KB" gives 307.
                        double dd = (double.Parse(propString, CultureInfo.InvariantCulture)) * factor;
                        return (long)dd;
                    }
                    catch
                    {
                        return 0;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Full, untrimmed text of the property. With no property wrapper the getter gives an empty
        /// string and the setter does nothing.
        /// </summary>
        public string DataString
        {
            get
            {
                if (_prop != null)
                {
                    string data = string.Empty;

                    XCoreWrapper.GetPropString(_image, _prop, ref data);

                    return data;
                }
                return string.Empty;
            }
            set
            {
                if (_prop != null)
                {
                    // A failed write throws ApplicationException carrying the core's status
                    // message, whereas SetString reports the same failure by returning false.
                    STATUS status = _prop.SetString(value);
                    if (status != STATUS.STATUS_OK)
                        throw new System.ApplicationException("Error in XProp::DataString\n" + XCoreWrapper.GetStatusMessage(status));
                }
            }
        }

        /// <summary>
        /// Relevance as -1, 0 or 1 for not relevant, relevant and remarkable; any other stored
        /// value, or a read that throws, gives 0.
        /// </summary>
        public virtual int ToXrtyRelevance
        {
            get
            {
                int returnValue = 0;
                if (_prop != null)
                {
                    try
                    {
                        XRTYPEDNUM xrty = GetXrtValue();
                        switch (xrty)
                        {
                            case XRTYPEDNUM.XRTY_RELEVANT: returnValue = 0; break;
                            case XRTYPEDNUM.XRTY_NOT_RELEVANT: returnValue = -1; break;
                            case XRTYPEDNUM.XRTY_REMARKABLE: returnValue = 1; break;
                        }
                    }
                    catch 
                    {
                        return 0;
                    }
                }
                return returnValue;
            }
            set
            {
                // Any value other than 1 or 0 falls to the not-relevant default, so 5 is stored
                // like -1; the bool returned by SetXrtValue is discarded.
                XRTYPEDNUM xrty = XRTYPEDNUM.XRTY_NOT_RELEVANT;
                switch (value)
                {
                    case 1: xrty = XRTYPEDNUM.XRTY_REMARKABLE;
                        break;
                    case 0: xrty = XRTYPEDNUM.XRTY_RELEVANT;
                        break;
                    case -1: xrty = XRTYPEDNUM.XRTY_NOT_RELEVANT;
                        break;
                }
                SetXrtValue(xrty);
            }
        }

        /// <summary>
        /// Sort key on a different scale from ToXrtyRelevance: relevant 0, not relevant 1,
        /// remarkable 2. An ascending sort therefore puts relevant first and remarkable last, and
        /// unmatched values also give 0.
        /// </summary>
        public virtual int SortOnRelevance
        {
            get
            {
                int returnValue = 0;
                if (_prop != null)
                {
                    try
                    {
                        XRTYPEDNUM xrty = GetXrtValue();
                        switch (xrty)
                        {
                            case XRTYPEDNUM.XRTY_RELEVANT: returnValue = 0; break;
                            case XRTYPEDNUM.XRTY_NOT_RELEVANT: returnValue = 1; break;
                            case XRTYPEDNUM.XRTY_REMARKABLE: returnValue = 2; break;
                        }
                    }
                    catch
                    {
                        return 0;
                    }
                }
                return returnValue;
            }
        }

        public long SortTimeToNumber
        {
            get
            {
                // Stays 0 when either wrapper is missing; the core call's status is ignored, so
                // the result is whatever value the call leaves in returnValue.
                long returnValue = 0;
                if (_image == null) return returnValue;
                if (_prop == null) return returnValue;
                XCoreWrapper.NormalizeDateTimeToLocalInteger(_image, _prop, ref returnValue);
                return returnValue;
            }
        }

        /// <summary>
        /// One-shot cache that alternates. A read with the cache empty builds the bitmap, stores it
        /// and returns it; the next read returns the same bitmap and empties the cache, so the
        /// third read builds a new one. A failed build leaves the cache empty, so the next read
        /// tries again.
        /// </summary>
        public ImageSource ThumbnailImage
        {
            get
            {
                if (_thumbnailImage == null)
                {
                    // Uses the private overload: GfxFmt.CreatePicture with no size limits and no
                    // stream fallback.
                    CreateBitmapSource(out _thumbnailImage);
                    return _thumbnailImage;
                }
                else
                {
                    ImageSource returnValue = _thumbnailImage;
                    _thumbnailImage = null;
                    return returnValue;
                }
            }
        }

        /// <summary>
        /// Same alternating cache as ThumbnailImage, but built with a height limit of 90 and the
        /// stream fallback of the public CreateBitmapSource.
        /// </summary>
        public ImageSource PictureImage
        {
            get
            {
                if (_pictureImage == null)
                {
                    CreateBitmapSource(out _pictureImage, 90);
                    return _pictureImage;
                }
                else
                {
                    ImageSource returnValue = _pictureImage;
                    _pictureImage = null;
                    return returnValue;
                }
            }
        }

        /// <summary>
        /// True unless the format's class is one of the eight listed below; unlisted classes count
        /// as text, and with no property wrapper the zero format from GetFormat is classified like
        /// any other.
        /// </summary>
        public bool HasTextRepresentation()
        {
            XRFORMAT format = GetFormat();
            XFMTCLASS fmtClass = XCoreWrapper.GetXrfmtClass(format);
            bool flag = true;
            switch (fmtClass)
            {
                case XFMTCLASS.XRFMTC_BINARY:
                case XFMTCLASS.XRFMTC_CONTACT:
                case XFMTCLASS.XRFMTC_DATE_TIME:
                case XFMTCLASS.XRFMTC_IODATA:
                case XFMTCLASS.XRFMTC_LOCATION:
                case XFMTCLASS.XRFMTC_USERDATA:
                case XFMTCLASS.XRFMTC_USER_APP:
                case XFMTCLASS.XRFMTC_USRPROP:
                    flag = false;
                    break;
            }
            return flag;
        }

        /// <summary>
        /// This throws ApplicationException when no property wrapper is held, where most readers
        /// here return a default value.
        /// </summary>
        public virtual XPROPID GetId()
        {
            if (_prop != null)
            {
                return _prop.GetId();
            }
            throw new System.ApplicationException("Error in XProp::GetId()");
        }

        /// <summary>
        /// Property form of ToString(), giving the same full, untrimmed text.
        /// </summary>
        public string toString
        {
            get
            {
                if (_prop != null)
                {
                    string text = string.Empty;
                    XCoreWrapper.GetPropString(_image, _prop, ref text);
                    return text;
                }
                return string.Empty;
            }
        }

        public override string ToString()
        {
            if (_prop != null)
            {
                string text = string.Empty;
                XCoreWrapper.GetPropString(_image, _prop, ref text);
                return text;
            }
            return string.Empty;
        }

        public string toLimitedString
        {
            get { return ToLimitedString(200); }
        }

        /// <summary>
        /// Cuts the text to maxLength characters without replacing line breaks as ShortText does. A
        /// maxLength of zero gives an empty string, and a negative maxLength makes Substring throw.
        /// </summary>
        public string ToLimitedString(int maxLength)
        {
            if (_prop != null)
            {
                string shortString = string.Empty;
                XCoreWrapper.GetPropString(_image, _prop, ref shortString);

                if (shortString.Length > maxLength)
                    shortString = shortString.Substring(0, maxLength);

                return shortString;
            }
            else
                return string.Empty;
        }

        public virtual XRTYPEDNUM GetXrtValue()
        {
            // Any status other than STATUS_OK yields the zero value of XRTYPEDNUM rather than an
            // error.
            XRTYPEDNUM xrtyNum = 0;
            XRTYPEDNUM readValue = 0;
            STATUS status = XCoreWrapper.GetPropXRT(_image, _prop, ref readValue);
            if (status == STATUS.STATUS_OK)
            {
                xrtyNum = readValue;
            }
            return xrtyNum;
        }

        /// <summary>
        /// Sets XRT values of each of the Xrt-properties.
        /// Valid values:
        ///		XRTYPEDNUM.XRTY_RELEVANT
        ///		XRTYPEDNUM.XRTY_REMARKABLE
        ///		XRTYPEDNUM.XRTY_NOT_RELEVANT
        /// </summary>
        public bool SetXrtValue(XRTYPEDNUM val)
        {
            // True only when the core reports STATUS_OK.
            return _prop.SetTypedNum(val) == STATUS.STATUS_OK;
        }

        public bool GetBoolValue(out bool val)
        {
            // val is cleared first but is passed by reference to the core, so read it only when
            // the result is true.
            val = false;
            return XCoreWrapper.GetPropBool(_image, _prop, ref val) == STATUS.STATUS_OK;
        }

        public bool SetBoolValue(bool val)
        {
            return _prop.SetBool(val) == STATUS.STATUS_OK;
        }

        public bool GetUintValue(out uint val)
        {
            // As with GetBoolValue, val is meaningful only when this returns true.
            val = 0;
            return (XCoreWrapper.GetPropULong(this._image, this._prop, ref val)) == STATUS.STATUS_OK;
        }

        /// <summary>
        /// Converts a timestamp to a normalized string
        /// </summary>
        public string ToNormalizedTime
        {
            // Falls back to the raw text when normalization fails, when the year is 0, or when
            // MkTime gives DateTime.MinValue. Otherwise the date is formatted by
            // DateTime.ToString() and so follows the current culture.
            get
            {
                string normalizedTime = ToString();
                XDATETIMEZONENAMED_EXT_CLR zonedTime = new XDATETIMEZONENAMED_EXT_CLR();
                if (!GetNormalizedTimeStamp(ref zonedTime))
                {
                    return normalizedTime;
                }
                if (zonedTime.Year != 0)
                {
                    System.DateTime dt = XLib6.common.MkTime(zonedTime, 0, 0, 0);
                    if (dt != System.DateTime.MinValue)
                    {
                        normalizedTime = dt.ToString();
                    }
                }
                return normalizedTime;
            }
        }

        /// <summary>
        /// Retrieves the normalized timestamp of the property; returns false if it could not be normalized.
        /// </summary>
        public virtual bool GetNormalizedTimeStamp(ref XDATETIMEZONENAMED_EXT_CLR result)
        {
            // Works on a local copy so that result is overwritten only on success; on failure the
            // caller's value is left as it was.
            XDATETIMEZONENAMED_EXT_CLR tempResult =  new XDATETIMEZONENAMED_EXT_CLR();
            STATUS retVal = XCoreWrapper.NormalizeDateTime(_image, _prop, ref tempResult);
            if (retVal == STATUS.STATUS_OK)
            {
                result = tempResult;
                return true;
            }
            return false;
        }

        public bool GetNormalizedTimeStampAsLocalInteger(ref long result)
        {
            // True only on STATUS_OK. Unlike SortTimeToNumber, this hands the wrappers to the core
            // without checking them for null first.
            STATUS retVal = XCoreWrapper.NormalizeDateTimeToLocalInteger(_image, _prop, ref result);
            return retVal == STATUS.STATUS_OK;
        }

        public bool SetData(XRFORMAT format, byte[] data, ulong dataLength)
        {
            if (_prop != null)
            {
                // dataLength is not used: the whole array is stored.
                return _prop.SetData(format, data) == STATUS.STATUS_OK;
            }
            return false;
        }

        public bool SetString(string s)
        {
            if (_prop != null)
            {
                STATUS status = _prop.SetString(s);
                if (status != STATUS.STATUS_OK)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public virtual XPROPTYPE GetPropertyType()
        {
            if (_prop != null)
            {
                return _prop.GetType();
            }
            // With no property wrapper the zero value of XPROPTYPE is returned, and PropType and
            // GetName pass it on unchanged.
            return 0;
        }

        /// <summary>
        /// The property's type, as GetPropertyType gives it.
        /// </summary>
        public XPROPTYPE PropType
        {
            get { return GetPropertyType(); }
        }

        public virtual XRFORMAT GetFormat()
        {
            if (_prop != null)
            {
                return _prop.GetFormat();
            }
            return 0;
        }

        public virtual string GetName(NODEID view)
        {
            // The name comes from the image and the property type through
            // XCoreWrapper.GetPropName.
            return XCoreWrapper.GetPropName(this._image, this.GetPropertyType());
        }

        public System.Runtime.InteropServices.ComTypes.IStream ToIStream()
        {
            if (_prop != null)
            {
                // The core's stream object is cast to the COM IStream interface; with no property
                // wrapper ApplicationException is thrown instead.
                return (System.Runtime.InteropServices.ComTypes.IStream)_prop.ToStream(_image);
            }
            throw new System.ApplicationException("Error in XProp::ToIStream()");
        }

        public System.IO.MemoryStream ToStream()
        {
            return ToStream(false);
        }
        public System.IO.MemoryStream ToStream(bool canIRememberToDisposeIt)
        {
            if (_prop != null)
            {
                return _prop.ToStream(_image, canIRememberToDisposeIt);
            }
            throw new System.ApplicationException("Error in XProp::ToStream()");
        }

        public XryImageWrapper ImageWrapper
        {
            get
            {
                return _image;
            }
        }

        public XryPropWrapper PropWrapper
        {
            get
            {
                return _prop;
            }
        }

        public SwigtypePVoid ToIStreamRaw()
        {
            return null;
        }

        /// <summary>
        /// Thumbnail path: asks GfxFmt.CreatePicture for a details picture with both limits at -1,
        /// and any exception is swallowed so the method returns false.
        /// </summary>
        bool CreateBitmapSource(out BitmapSource outImage)
        {
            outImage = null;
            try
            {
                if (GfxFmt.CreatePicture(this, out outImage, -1, -1, CREATE_PICTURE_OPTION.CREATE_FOR_DETAILS))
                    return true;
                return false;
            }
            catch (System.Exception)
            { }
            return false;
        }

        /// <summary>
        /// Works in two stages: GfxFmt.CreatePicture with MaxHeight first, then decoding the raw
        /// stream with WPF. The second stage runs only when CreatePicture throws; a plain false
        /// return ends the method with false.
        /// </summary>
        public bool CreateBitmapSource(out BitmapSource outImage, int MaxHeight)
        {
            outImage = null;
            try
            {
                if (GfxFmt.CreatePicture(this, out outImage, MaxHeight, -1, CREATE_PICTURE_OPTION.CREATE_FOR_DETAILS))
                    return true;
                return false;
            }
            catch (System.Exception)
            { }

            try
            {
                System.IO.MemoryStream outMemStream = ToStream();

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // IgnoreColorProfile skips embedded color profiles. OnLoad reads the whole stream
                // during EndInit, which lets the stream be disposed further down, and Freeze makes
                // the bitmap read-only and usable from other threads.
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = outMemStream;
                image.EndInit();
                image.Freeze();
                outImage = image;

                // Height is in device-independent units and equals PixelHeight only at 96 DPI. The
                // factor fits the longer side to MaxHeight: a 400 by 300 pixel image with
                // MaxHeight 90 gives 90/400 = 0.225, and so 90 by 68 pixels, since Math.Round
                // turns 67.5 into the even 68. A wide image whose height is already within
                // MaxHeight is not scaled.
                if (image.Height > MaxHeight)
                {
                    double factor = (double)MaxHeight / Math.Max(image.PixelWidth, image.PixelHeight);
                    int width = (int)(Math.Round(factor * image.PixelWidth));
                    int height = (int)(Math.Round(factor * image.PixelHeight));

                    BitmapSource resizedImg = CreateResizedImage(image, width, height);
                    outImage = resizedImg;
                }
                else
                {
                    outImage = image;
                }
                if (outMemStream != null)
                    outMemStream.Dispose();
                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Draws a white rectangle, which the empty Pen leaves without an outline, then stretches
        /// the source over it, so transparent areas end up white. The drawing is rendered at 96 DPI
        /// into a bitmap of width by height pixels.
        /// </summary>
        private static BitmapSource CreateResizedImage(ImageSource source, int width, int height)
        {
            var rect = new System.Windows.Rect(0, 0, width, height);

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(Brushes.White, new System.Windows.Media.Pen(), rect);
                drawingContext.DrawImage(source, rect);
            }

            var resizedImage = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, System.Windows.Media.PixelFormats.Default);
            resizedImage.Render(drawingVisual);
            return resizedImage;
        }

        /// <summary>
        /// The image and property pair that every core call in this class is given.
        /// </summary>
        XryImageWrapper _image;
        XryPropWrapper _prop;
        /// <summary>
        /// One-shot caches behind ThumbnailImage and PictureImage; each is filled on one read and
        /// emptied on the next.
        /// </summary>
        BitmapSource _thumbnailImage;
        BitmapSource _pictureImage;
    }
}
