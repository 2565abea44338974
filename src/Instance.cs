/*
 * Loads a person-like record from a data row and renders its properties as HTML fragments.
 * Instance.Properties asks each property of the instance's Entity for an InstanceProperty and
 * drops the ones named "IGNORE". An InstanceProperty holds either one value (SetData) or rows of
 * values (AddData). Which of the two it holds is fixed by whether its constructor added any
 * headers. Value then builds the HTML: one table per stored row, or a single formatted value.
 * Photos become inline JPEG images, dates become day/month/year text, other values are
 * HTML-encoded, and empty results show as "-".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
namespace GDPRTool
{
    public class Instance
    {
        public int EntityId { get; private set; }
        public string DisplayName { get; private set; }
        private Entity EntityType { get; set; }
        /// <summary>
        /// The row must have "EntityId" and "DisplayName" columns; a DBNull EntityId makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public Instance(DataRow dr, Entity nEntityType)
        {
            EntityId = Convert.ToInt32(dr["EntityId"]);
            DisplayName = dr["DisplayName"].ToString();
            EntityType = nEntityType;
        }

        /// <summary>
        /// Built anew on every read, in the order of EntityType.Properties. If any
        /// GetInstanceProperty call returns null, the loop stops and the whole result is null, so
        /// callers must check for null rather than for an empty list.
        /// </summary>
        public InstanceProperties Properties
        {
            get
            {
                var ips = new InstanceProperties();
                foreach (var ep in EntityType.Properties)
                {
                    var ip = ep.GetInstanceProperty(EntityId);
                    if (ip == null) { ips = null;break; }
                    // IgnoreProperty returns a new object on each access, so the match is by
                    // DisplayName only: any property whose name equals "IGNORE" is left out.
                    if (!ip.DisplayName.Equals(InstanceProperty.IgnoreProperty.DisplayName)) { ips.Add(ip); }
                }
                return ips;
            }
        }
    }
    public class InstanceProperties : List<InstanceProperty> { }
    public class InstanceProperty
    {
        /// <summary>
        /// Only its DisplayName is set; it serves as a name to compare against.
        /// </summary>
        public static InstanceProperty IgnoreProperty { get { return new InstanceProperty() { DisplayName = "IGNORE" }; } }

        /// <summary>
        /// Table
        /// </summary>
        private readonly string TblHdr = "<table><tbody>";
        /// <summary>
        /// Each row of the rendered table puts the header text in a cell with class TblColHdr and
        /// the value in the next cell.
        /// </summary>
        private readonly string TblDataHdr = "<tr><td class=\"TblColHdr\">";
        private readonly string TblDataMid = "</td><td>";
        private readonly string TblDataFtr = "</td></tr>";
        private readonly string TblFtr = "</tbody></table>";
        /// <summary>
        /// _headers and _headerfieldnames are parallel lists: index i of both describes the same
        /// column, and AddHeader keeps them in step.
        /// </summary>
        private List<string> _headers { get; set; } = new List<string>();
        private List<string> _headerfieldnames { get; set; } = new List<string>();
        /// <summary>
        /// Each inner list holds one raw value per entry of _headerfieldnames, in the same order;
        /// formatting is deferred until Value is read.
        /// </summary>
        private List<List<object>> _datarows { get; set; } = new List<List<object>>();
        /// <summary>
        /// Tabular mode depends only on headers added in the constructor; when it is on, _data is
        /// never read.
        /// </summary>
        private bool IsTabularData { get { return (_headers.Count > 0); } }

        /// <summary>
        /// Non-Table
        /// </summary>
        private object _data { get; set; }

        /// <summary>
        /// Photo
        /// </summary>
        private readonly double MaxPhotoWidth = 100;

        public string DisplayName { get; private set; }
        /// <summary>
        /// With 3 headers and 2 stored rows the result is a 3-line table, then "&lt;br /&gt;", then
        /// a second 3-line table. A row shorter than the header list shows only as many lines as it
        /// has values.
        /// </summary>
        public string Value
        {
            get
            {
                var sVal = "";
                if (IsTabularData)
                {
                    //tabular data which should be presented as columns in a table
                    if (_datarows.Count > 0)
                    {
                        // The spacer is empty for the first row, so "<br />" appears only between
                        // tables, never before the first.
                        var sSpacer = "";
                        foreach (var dr in _datarows)
                        {
                            sVal += sSpacer;
                            sSpacer = "<br />";
                            //if the headers- set the amount of data from the config to show
                            var iFields = _headers.Count;
                            //but not more than the amount of columns in the datarow
                            if (dr.Count < iFields) { iFields = dr.Count; }

                            sVal += TblHdr;
                            for (var i = 0; i < iFields; i++)
                            {
                                sVal += TblDataHdr;
                                sVal += _headers[i];
                                sVal += TblDataMid;
                                sVal += DataValue(dr[i]);
                                sVal += TblDataFtr;
                            }
                            sVal += TblFtr;
                        }
                    }
                }
                else
                {
                    //single data item
                    sVal = DataValue(_data);
                }
                // This only matters in tabular mode with no rows, since DataValue never returns an
                // empty string.
                if (sVal.Length == 0) { sVal = "-"; }

                return sVal;
            }
        }

        private InstanceProperty() { }
        /// <summary>
        /// The header pairs map a shown label to a column name, and their order sets the line order
        /// in each rendered table. A field that passes neither check gets no headers and is treated
        /// as a single value.
        /// </summary>
        public InstanceProperty(EntityProperty ep)
        {
            DisplayName = ep.DisplayName;
            if (ep.FieldName.IsVisitorPhotoHistory())
            {
                AddHeader("Photo Taken", "TakenAt");
                AddHeader("Photo", "Photo");
            } else if (ep.FieldName.IsVisitHistory())
            {
                AddHeader("Visit Date", "DateOfVisit");
                AddHeader("Signed In", "SignedInAt");
                AddHeader("Signed Out", "SignedOutAt");
                AddHeader("Last Name", "LastName");
                AddHeader("First Name", "FirstName");
                AddHeader("Organisation", "Organisation");
                AddHeader("Visiting", "Reason");
                AddHeader("Vehicle Reg", "VehicleReg");
                AddHeader("DBS No", "DBSNo");
                AddHeader("Telephone", "Telephone");
                AddHeader("Custom Field 1", "CustomField1");
                AddHeader("Custom Field 2", "CustomField2");
            }
        }

        private void AddHeader(string HdrName, string HdrFieldName)
        {
            _headers.Add(HdrName);
            _headerfieldnames.Add(HdrFieldName);
        }

        /// <summary>
        /// Byte arrays are turned into an image tag and DateTimes into fixed-format text, and
        /// neither is HTML-encoded. Every other type goes through ToString and is encoded, so text
        /// from the database cannot inject markup into the page.
        /// </summary>
        private string DataValue(object oValue)
        {
            var sVal = "";

            //any data item can be null/DBNull
            if (oValue != null)
            {
                if (oValue != DBNull.Value)
                {
                    if (oValue is byte[])
                    {
                        sVal = FORMAT_PHOTO((byte[])oValue);
                    }
                    else if (oValue is DateTime)
                    {
                        var dt = (DateTime)oValue;
                        // A value at exactly midnight shows only the date; any other time adds "
                        // at " and a 24-hour HH:mm time.
                        if (dt.Date.Equals(dt))
                        {
                            sVal = dt.ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            sVal = dt.ToString("dd/MM/yyyy") + " at " + dt.ToString("HH:mm");
                        }
                    }
                    else
                    {
                        sVal = WebUtility.HtmlEncode(oValue.ToString());
                    }
                }
            }
            // Also covers null, DBNull and values whose text is empty.
            if (sVal.Length == 0) { sVal = "-"; }
            return sVal;
        }

        public void SetData(object data)
        {
            _data = data;
        }

        /// <summary>
        /// Values are read by the field names registered in the constructor; extra columns in the
        /// row are ignored. A missing column stores the string "-", which DataValue later shows
        /// unchanged.
        /// </summary>
        public void AddData(DataRow dr)
        {
            var drVals = new List<object>();
            foreach (var fld in _headerfieldnames)
            {
                if (dr.Table.Columns.Contains(fld))
                {
                    //fld exists in datarow, retrieve value
                    drVals.Add(dr[fld]);
                }
                else
                {
                    //fld doesn't exist in datarow...add placeholder
                    drVals.Add("-");
                }
            }
            _datarows.Add(drVals);
        }

        /// <summary>
        /// Decodes the bytes as an image, re-encodes them as JPEG, and scales the result down to
        /// MaxPhotoWidth when it is wider, keeping the aspect ratio. Example: a 400x300 photo gives
        /// Ratio 0.25 and a 100x75 JPEG.
        /// </summary>
        private string FORMAT_PHOTO(byte[] InitialPhoto)
        {
            var R = "";
            byte[] ResizedPhoto = null;
            var PhotoWidth = 0;
            try
            {
                byte[] jpegPhoto = null;
                using (var ms = new MemoryStream(InitialPhoto))
                using (var photo = Image.FromStream(ms))
                {
                    // The width is captured before the stream and image are disposed at the end of
                    // the using block.
                    PhotoWidth = photo.Width;
                    using (var ms2 = new MemoryStream())
                    {
                        photo.Save(ms2, System.Drawing.Imaging.ImageFormat.Jpeg);
                        jpegPhoto = ms2.ToArray();
                    }
                }
                if (jpegPhoto != null)
                {
                    //JPEG-ified photo
                    if (PhotoWidth <= MaxPhotoWidth)
                    {
                        //One we don't need resize
                        ResizedPhoto = jpegPhoto;
                    } else
                    {
                        //Resize with jpegPhoto
                        using (var ms3 = new MemoryStream(jpegPhoto))
                        using (var bmJpeg = new Bitmap(ms3))
                        {
                            //calculate the new height to avoid distortion
                            double Ratio = MaxPhotoWidth / Convert.ToDouble(PhotoWidth);

                            int iNewWidth = Convert.ToInt32(Math.Floor(Convert.ToDouble(bmJpeg.Width) * Ratio));
                            // Math.Floor rounds the size down. A height that floors to 0 makes the
                            // Bitmap constructor throw, and execution lands in the catch below.
                            int iNewHeight = Convert.ToInt32(Math.Floor(Convert.ToDouble(bmJpeg.Height) * Ratio));

                            using (var bmResize = new Bitmap(iNewWidth, iNewHeight))
                            using (var gph = Graphics.FromImage(bmResize))
                            {
                                gph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                gph.DrawImage(bmJpeg, 0, 0, iNewWidth, iNewHeight);
                                using (var ms4 = new MemoryStream())
                                {
                                    bmResize.Save(ms4, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    ResizedPhoto = ms4.ToArray();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //failed to create a valid image, don't need to do anything here
                ResizedPhoto = null;
            }
            GC.Collect();
            if (ResizedPhoto != null)
            {
                // The JPEG is embedded inline as a base64 data URI, so the HTML needs no separate
                // image file.
                R = "<img src=\"data:image/jpeg;base64," + Convert.ToBase64String(ResizedPhoto) + "\" />";
            } else
            {
                // Example: a 2048-byte array that cannot be decoded shows as "2048 byte(s) -
                // INVALID IMAGE FORMAT".
                R = InitialPhoto.Length.ToString() + " byte(s) - INVALID IMAGE FORMAT";
            }
            return R;
        }
    }
    public class Instances : List<Instance> { }
}
