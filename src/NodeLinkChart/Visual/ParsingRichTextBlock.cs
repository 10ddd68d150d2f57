using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.utilities;
using System.Windows.Documents;
using CommonWPF;

namespace NodeLinkChart.Visual
{
    /// <summary>
    /// A UserControl wrapper around ParsingRichTextBox that forwards text, colours and link events
    /// to it.
    /// </summary>
    public class ParsingRichTextBlock:UserControl
    {
        protected ParsingRichTextBox _titleLabel;

        //the internal setting of the dependency property is caused, when the 
        //property is set directly instead of its XAML representation
        public static readonly DependencyProperty AdjustedPaddingProperty = DependencyProperty.Register("AdjustedPadding", typeof(Thickness), typeof(ParsingRichTextBlock),
           new PropertyMetadata(new PropertyChangedCallback(OnAdjustedPaddingChange)));

        protected bool _hasContent;
        public bool HasTextContent { get { return _hasContent; } }
        
        public delegate void FontSizeChangeDelegate(object sender);
       
        public Thickness AdjustedPadding
        {
            get { return (Thickness)GetValue(AdjustedPaddingProperty); }
            set { SetValue(AdjustedPaddingProperty, value); }
        }

        

        public static void OnAdjustedPaddingChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ParsingRichTextBlock ptB = o as ParsingRichTextBlock;
            if (ptB != null)
            {
                Thickness thick = (Thickness)e.NewValue;

                // The left and right padding are added together and applied only on the right, so
                // text keeps its left edge and reserves the whole width on one side.
                ptB.Padding = new Thickness(0, 0, thick.Right + thick.Left, 0);
            }
        }

        /// <summary>
        /// Builds a plain string of about the same width as the formatted text: images count as
        /// "MM" and links are flattened. Formats must be sorted, must not overlap and must lie
        /// inside the text, or Substring throws.
        /// </summary>
        protected string createSizingString(string text, List<TextFormat> formats)
        {
            if (formats == null || formats.Count == 0)
                return text;
            else
            {
                string res = "";

                int lastInterval = 0;

                //first attach the text to the first format start
                int endInterval = text.Length;
                if (formats != null && formats.Count > 0)
                    endInterval = formats[0].StartChar;

                string leadingText = text.Substring(lastInterval, endInterval - lastInterval);
                res += leadingText;

                lastInterval = endInterval; //lastInterval should be at the end of the newly attached text.


                if (formats != null)
                {
                    int index = 0;
                    foreach (TextFormat format in formats)
                    {
                        switch (format.FormatType)
                        {
                            case TextFormat.Type.LinkString:

                                res += createSizingLinkString(text, format);

                                break;

                            case TextFormat.Type.Image:

                                res += "MM"; //default image width

                                break;

                            case TextFormat.Type.ColoredRun:
                            default:

                                 res += text.Substring(format.StartChar, format.EndChar - format.StartChar);

                                break;
                        }



                        //update lastInterval to the end of the inserted text.
                        lastInterval = format.EndChar;
                      

                        //attach up until next format (the end of the text if this is the last format)
                        if (index < formats.Count - 1)
                        {                           

                            //compute end of next original text piece
                            endInterval = formats[index + 1].StartChar;

                            string attachedText = text.Substring(lastInterval, endInterval - lastInterval);
                             res += attachedText;

                            //update lastInterval to the end of the attached text.
                            lastInterval = endInterval;
                        }

                        index++;
                    }
                }

                //make sure that the whole text is included
                if (lastInterval < text.Length)
                {
                    res += text.Substring(lastInterval);
                }

                return res;
            }
        }

        /// <summary>
        /// Child positions are relative to the link's StartChar, so each one is shifted by
        /// format.StartChar before indexing text. For example, a child at 2 in a link starting at
        /// 10 reads from 10 + 2 = 12.
        /// </summary>
        string createSizingLinkString(string text, TextFormat format)
        {
             string res = "";

            int lastInterval = format.StartChar;
            int endInterval = format.EndChar;
            if (format.Children.Count > 0)
                endInterval = format.Children[0].StartChar + format.StartChar;

            string leadingText = text.Substring(lastInterval, endInterval - lastInterval);
            res += leadingText;

            lastInterval = endInterval; //lastInterval should be at the end of the newly attached text.

            
            //add children

            int index = 0;
            foreach (TextFormat child in format.Children)
            {
                Common.utilities.TextFormat.Type typ=child.FormatType;
                
                switch (typ)
                    {
                        case TextFormat.Type.Image:

                            res += "MM"; //default image width

                            break;

                        default:

                            res +=
                                text.Substring(child.StartChar + format.StartChar,
                                               child.EndChar + format.StartChar - (child.StartChar + format.StartChar));


                            break;
                    }

                

                //update lastInterval to the end of the inserted text.
                lastInterval = child.EndChar + format.StartChar;

                //attach up until next format (the end of the text if this is the last format)
                if (index < format.Children.Count - 1)
                {
                    //compute end of next original text piece
                    endInterval = format.Children[index + 1].StartChar + format.StartChar;

                    string attachedText = text.Substring(lastInterval, endInterval - lastInterval);
                    res += attachedText;

                    //update lastInterval to the end of the attached text.
                    lastInterval = endInterval;
                }

                index++;
            }

            //make sure that the whole text is included
            if (lastInterval < format.EndChar)
            {
                res += text.Substring(lastInterval, format.EndChar - lastInterval);
            }

            return res;
        }

        public void setWidthToContent(bool sizeToContent)
        {
            _wrap = !sizeToContent;

            _titleLabel.setWidthToContent(sizeToContent);
        }

        public ParsingRichTextBlock(ITextColorProvider colorProvider,ITextImageProvider imageProvider)
        {
            _titleLabel = new ParsingRichTextBox(colorProvider,imageProvider);

            _titleLabel.Background = new SolidColorBrush(Colors.Transparent);

            _titleLabel.Margin = new Thickness(0);

            _titleLabel.HorizontalAlignment = HorizontalAlignment.Stretch;
            _titleLabel.VerticalAlignment = VerticalAlignment.Top;


            Content = _titleLabel;

            // The text starts out sized to its content with no wrapping.
            setWidthToContent(true);

        }

        bool _wrap;


        #region Events

        public event EventHandler<LinkClickedEventArgs> LinkClicked
        {
            add { _titleLabel.LinkClicked+=value; }
            remove { _titleLabel.LinkClicked-=value; }
        }

        

        #endregion

        public event EventHandler<LinkTooltipVisibleEventArgs> LinkTooltipVisible
        {
            add { _titleLabel.LinkTooltipVisible+=value; }
            remove { _titleLabel.LinkTooltipVisible-=value; }
        }

        /// <summary>
        /// text must not be null, because Length is read before it is passed on.
        /// </summary>
        public virtual void setText(string text, List<TextFormat> formats, string elementId)
        {
            if (text.Length > 0)
                 _hasContent = true; 
            else
                 _hasContent = false; 

            _titleLabel.setText(text,formats, elementId);
        }

        public void updateColors(ColorManager colorManager)
        {
            _titleLabel.updateColors(colorManager);
        }
    }
}
