using System.Collections.Generic;
using System.Linq;

namespace Circuit
{
    /// <summary>
    /// A general-purpose multi-or-single line static text field
    /// </summary>
    public class TextField
    {
        string _text, _placeHolder;
        bool _multiline, _isCode;

        public string Text {
            get {
                return _text;
            }
            set {
                _text = value;
            }
        }

        public string Placeholder {
            set {
                _placeHolder = value;
            }
        }

        public bool IsMultiline
        {
            set {
                _multiline = value;
            }
        }

        public bool IsCode
        {
            set {
                _isCode = value;
            }
        }

        /// <summary>
        /// Setters only; the stored values are read elsewhere when the control is built.
        /// </summary>
        public TextField(string txt, string placeholder)
        {
            _text = txt;
            _placeHolder = placeholder;
        }
    }

    /// <summary>
    /// Control holder for a check box
    /// </summary>
    public class CheckBox
    {
        bool _checked;

        /// <summary>
        /// Sets whether the checkbox is checked
        /// </summary>
        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        /// <param name="check">if set to <c>true</c> [check].</param>
        public CheckBox(bool check)
        {
            Checked = check;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        public CheckBox()
        {
        }
    }

    /// <summary>
    /// A widget for specifying a file path, either from local storage or cloud storage
    /// </summary>
    public class FilePicker
    {
        string _filePath;
        List<string> _filters;
        bool _refreshFromShare;

        public string FilePath
        {
            set
            {
                _filePath = value;
            }
        }

        public List<string> FileTypeFilter
        {
            get
            {
                return _filters;
            }
            private set
            {
                _filters = value;
            }
        }

        public bool Refresh
        {
            set
            {
                _refreshFromShare = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilePicker"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="filters">The filters.</param>
        public FilePicker(string filePath, params string[] filters)
        {
            this.FilePath = filePath;
            this.FileTypeFilter = filters.ToList();
        }
    }
}
