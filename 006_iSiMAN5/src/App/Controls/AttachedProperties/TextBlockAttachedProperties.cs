/*
 * Turns a small tag markup string into the Inlines of a TextBlock. Setting FormattedText clears
 * the block and adds the result of Traverse. Traverse asks SplitIntoSections to cut the string
 * into plain-text pieces and whole tagged sections, and GetTokenInfo finds each section by
 * matching an opening tag to its closing tag. A single tagged section becomes a Bold, Italic,
 * Underline, LineBreak, Hyperlink or inline image whose contents are traversed again, while
 * several sections become a Span of their results. Clicking a link opens it through the operating
 * system.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace iSiMAN5.App.Controls.AttachedProperties
{
	public static class TextBlockAttachedProperties
	{
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached(
			"FormattedText",
			typeof(string),
			typeof(TextBlockAttachedProperties),
			new UIPropertyMetadata("", FormattedTextChanged));

		//Gets the Text dependency property from a UIElement  
		public static string GetFormattedText(DependencyObject obj)
		{
			return (string)obj.GetValue(FormattedTextProperty);
		}

		//Sets the Text dependency property from a UIElement  
		public static void SetFormattedText(DependencyObject obj, string value)
		{
			obj.SetValue(FormattedTextProperty, value);
		}



		//Traverse through the tags and recursively convert to WPF controls  
		private static Inline Traverse(String value)
		{
			//Split string into sections  
			string[] strSections = SplitIntoSections(value);

			//Parent  
			int sectionCount = strSections.Length;
            // A single section is converted directly. Zero sections, from a null or empty value,
            // and two or more both go to the Span branch, so empty input yields an empty Span.
            if (sectionCount.Equals(1))
			{
				//This is an element, convert the text to a control  

				//Holds control  
				string strItem = strSections[0];

				//Determine the type and contents of tag  
				string strToken;
				int intStart;
                int startContents;

				// A section without a complete tag, such as plain text, becomes a plain Run.
				if (GetTokenInfo(strItem, out strToken, out intStart, out startContents))
				{
					//Get the contents  
					int tokenLength = strToken.Length;
					// A self-closing tag ends right after the token, so it has no contents.
					// Otherwise the contents sit between the opening tag and a closing tag one
					// character longer: for "<B>hi</B>" the length is 9 - 1 - 3 * 2 = 2, which
					// gives "hi".
					string strContents = tokenLength.Equals(startContents - intStart)
                        ? null
                        : strItem.Substring(strToken.Length, strItem.Length - 1 - strToken.Length * 2);

					//Which tag is it?  
					switch (strToken.ToUpper())
					{
						//Bold text - <B>text</B>  
						case "<B>":
						case "<BOLD>":
							return new Bold(Traverse(strContents));


						//Italic text - <I>text</I>  
						case "<I>":
						case "<ITALIC>":
							return new Italic(Traverse(strContents));


						//Underline text - <U>text</U>  
						case "<U>":
						case "<UNDERLINE>":
							return new Underline(Traverse(strContents));


						//Line break - <BR> / <BR/>
						case "<BR>":
						case "<BR/>":
						case "<LINEBREAK/>":
							var ctrlLineBreak = new LineBreak();
							return ctrlLineBreak;
                            
                        //Hyperlink - <A {target}>text</A>  
                        case "<A>":
                        case "<LINK>":
							{
								// The contents must start with "{uri}" followed by the display
								// text. For "{u}Go" the braces sit at 0 and 2, which gives the URI
								// "u" and the text "Go".
								int intUriStart = strContents.IndexOf("{");
								int intUriEnd = strContents.IndexOf("}");
								string strUri = strContents.Substring(intUriStart + 1, intUriEnd - 1);
								string strDisplay = strContents.Substring(intUriEnd + 1);

								Hyperlink ctrlLink = new Hyperlink
								{
									NavigateUri = new Uri(strUri)
								};

								//On a click of the link - shoot the event off to the root - e.g. a button will catch this  
								ctrlLink.RequestNavigate += Hyperlink_RequestNavigate;

								ctrlLink.Inlines.Add(strDisplay);
								return ctrlLink;
							}


						//Image - <IMG {source}/>  
						case "<IMG>":
						case "<IMAGE>":
							{
								
								System.Windows.Controls.Image ctrlImage = new System.Windows.Controls.Image();
								var newSource = new Uri(strContents);
								BitmapImage bitmapImage = new BitmapImage(newSource);
								ctrlImage.Source = bitmapImage;

								// The image is sized to the bitmap's own width and height in
								// device-independent units.
								ctrlImage.Width = bitmapImage.Width;
								ctrlImage.Height = bitmapImage.Height;

								InlineUIContainer uiContainer = new InlineUIContainer() { Child = ctrlImage };

								return uiContainer;
							};


						//Unrecognized Tag/Invalid Syntax  
						default:
							// A tag with an unknown name keeps the whole section, tags included,
							// as literal text.
							return new Run(strItem);
					}

				}
				else
				{
					return new Run(strItem);
				}
			}
			else
			{
				//Multiple sections - iterate and handle each child seperately then output  

				//Wrap up controls into a Span - this is a holding area i.e. a list  
				Span ctrlSpan = new Span();

				//Output each section into a string  
				foreach (var item in strSections)
				{
					//Process this tag seperately  
					ctrlSpan.Inlines.Add(Traverse(item));
				}

				//Return in-line controls  
				return ctrlSpan;
			}
		}

		//User clicked on a hyperlink  
		private static void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			// Hands the link's URI to the shell, which opens it with the default handler for its
			// scheme.
			Process.Start(e.Uri.ToString());
		}



		//Get the token and start positions of the next tag  
		private static bool GetTokenInfo(string value, out string token, out int startIndex, out int endIndex)
		{
			//Result  
			token = null;
			// Returns false when there is no '<', no '>' or no matching closing tag. Otherwise
			// endIndex is the position just past the closing tag, or just past a self-closing
			// token.
			endIndex = -1;

			//Find starting tag  
			startIndex = value.IndexOf("<");
			int intEnd = startIndex < 0 ? -1 : value.IndexOf(">", startIndex);

			if (startIndex < 0)
				return false;

			if (intEnd < 0)
				return false;

			//Get first token  
			token = value.Substring(startIndex, intEnd - startIndex + 1);

			//Check if this is a self-closing tags e.g. BR / IMG  
			if (token.EndsWith("/>") || token.ToUpper() == "<BR>")
			{
				//Single tag - i.e. no contents (such as an <IMG> tag)  
				endIndex = startIndex + token.Length;

				return true;
			}
			//Find closing tag  
			else
			{
				//Wrapper around another control - format for closing string is CHAR/TOKEN (e.g. /B or /FONT)  
				string strClosingToken = token.Insert(1, "/");

				//Find closing tag -iterate through characters  
				int intNested = 0;
				// intNested counts the opening tags still unmatched while the scan moves forward
				// from intIter, so nested tags of the same name pair up correctly. For
				// "<B>a<B>b</B></B>" the scan steps to 3, 7, 12 and 16 with nesting 1, 2, 1 and 0,
				// and it ends at 16.
				int intIter = 0;

				do
				{
					// An opening tag counts only when it comes before the next closing tag. When
					// no closing tag is left, the search fails and the caller treats the text as
					// plain.
					int intOpenTagPos = value.IndexOf(token, intIter);
					int intCloseTagPos = value.IndexOf(strClosingToken, intIter);

					//Found an opening tag  
					if ((intOpenTagPos >= 0) && intOpenTagPos < intCloseTagPos)
					{
						//Open tag encountered - push more tags further in  
						intNested++;

						//Set next iter  
						intIter = intOpenTagPos + token.Length;
					}
					else if ((intCloseTagPos >= 0) && (intNested > 0))
					{
						//Nested closing tag encountered, roll-back  
						intNested--;

						//Set next iter  
						intIter = intCloseTagPos + strClosingToken.Length;
					}
					else
					{
						//No closing tags found - default to end of string  
						return false;
					}
				} while (intNested > 0);

				//Done - finish pos is in intIter  
				endIndex = intIter;

				return true;
			}
		}

		//Split the given value into a logical structure (and nested children)  
		private static string[] SplitIntoSections(string value)
		{
			//List of strings  
			List<string> lstStrings = new List<string>();

			//Loop through string - find each tag then its close tag  
			while (!string.IsNullOrEmpty(value))
			{
				//Get start and end of next tag  
				int intTagStart;
                int intTagEnd;

				// Each pass peels off any text before the next tag, then the whole tag through its
				// closing tag. For example, "ab<B>c</B>d" splits into "ab", "<B>c</B>" and "d".
				if (GetTokenInfo(value, out string next, out intTagStart, out intTagEnd))
				{
					//Non-tagged string at beginning of string  
					if (intTagStart > 0)
					{
						//Hold tag  
						lstStrings.Add(value.Substring(0, intTagStart));
					}

					//Hold tag  
					lstStrings.Add(value.Substring(intTagStart, intTagEnd - intTagStart));

					//Move on  
					value = value.Substring(intTagEnd);
				}
				else
				{
					//No valid HTML tag found - end of parsing  
					lstStrings.Add(value);
					// Text without a complete tag is kept whole as the last section and ends the
					// loop.
					value = null;
				}
			}

			//Return list that contains each parsed control  
			return lstStrings.ToArray();
		}

		private static void FormattedTextChanged(DependencyObject sender,
			DependencyPropertyChangedEventArgs e)
		{
			//Get value  
			string value = e.NewValue as string;
			// Only a TextBlock is filled, and the value is parsed again from scratch on every
			// change.
			if (sender is TextBlock ctrl)
			{
				//Clear all contents  
				ctrl.Inlines.Clear();

				//Re-build inline contents  
				//parse value and build up controls  
				ctrl.Inlines.Add(Traverse(value));
			}

		}
	}
}
