/*
 * Shows text in a TextBlock and draws every occurrence of a phrase with its own background and
 * foreground brushes. Each of its six dependency properties calls UpdateHighlighting when it
 * changes, and that rebuilds Inlines from scratch. IndexOfAll finds the match positions with a
 * regex built from the escaped phrase. ApplyHighlight then interleaves plain text with colored
 * Runs at those positions. Its own Text property hides TextBlock.Text, so content must be set
 * through this property for highlighting to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CalroNia.Wpf.Controls
{
	public class HighlightTextBlock : TextBlock
	{
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public string HighlightPhrase
		{
			get { return (string)GetValue(HighlightPhraseProperty); }
			set { SetValue(HighlightPhraseProperty, value); }
		}

		public Brush HighlightBackground
		{
			get { return (Brush)GetValue(HighlightBackgroundProperty); }
			set { SetValue(HighlightBackgroundProperty, value); }
		}

		public Brush HighlightForeground
		{
			get { return (Brush)GetValue(HighlightForegroundProperty); }
			set { SetValue(HighlightForegroundProperty, value); }
		}

		public bool IsCaseSensitive
		{
			get { return (bool)GetValue(IsCaseSensitiveProperty); }
			set { SetValue(IsCaseSensitiveProperty, value); }
		}

		public bool IsEqualsSearch
		{
			get { return (bool)GetValue(IsEqualsSearchProperty); }
			set { SetValue(IsEqualsSearchProperty, value); }
		}

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(nameof(Text), typeof(string), typeof(HighlightTextBlock),
			new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender, UpdateHighlighting));

		public static readonly DependencyProperty HighlightPhraseProperty =
			DependencyProperty.Register(nameof(HighlightPhrase), typeof(string), typeof(HighlightTextBlock),
			new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender, UpdateHighlighting));

		public static readonly DependencyProperty HighlightBackgroundProperty =
			DependencyProperty.Register(nameof(HighlightBackground), typeof(Brush), typeof(HighlightTextBlock),
			new FrameworkPropertyMetadata(Brushes.Yellow, FrameworkPropertyMetadataOptions.AffectsRender, UpdateHighlighting));

		public static readonly DependencyProperty HighlightForegroundProperty =
			DependencyProperty.Register(nameof(HighlightForeground), typeof(Brush), typeof(HighlightTextBlock),
			new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender, UpdateHighlighting));

		public static readonly DependencyProperty IsCaseSensitiveProperty =
			DependencyProperty.Register(nameof(IsCaseSensitive), typeof(bool), typeof(HighlightTextBlock),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, UpdateHighlighting));

		public static readonly DependencyProperty IsEqualsSearchProperty =
			DependencyProperty.Register(nameof(IsEqualsSearch), typeof(bool), typeof(HighlightTextBlock),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, UpdateHighlighting));

		/// <summary>
		/// Static change callback shared by all six properties.
		/// </summary>
		private static void UpdateHighlighting(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as HighlightTextBlock)?.ApplyHighlight();
		}

		/// <summary>
		/// With an empty phrase or no match, the whole text is added as one plain inline.
		/// </summary>
		private void ApplyHighlight()
		{
			Inlines.Clear();
			if (string.IsNullOrEmpty(HighlightPhrase))
			{
				Inlines.Add(Text);
				return;
			}

			var indexOfAllResult = IndexOfAll(Text, HighlightPhrase, IsCaseSensitive, IsEqualsSearch);
			if (indexOfAllResult.Count == 0)
			{
				Inlines.Add(Text);
				return;
			}

			// Trace for Text "abcab" and phrase "ab": matches are at 0 and 3. The first pass adds
			// "" and a highlighted "ab", and written becomes 2. The second adds "c" and "ab", and
			// written becomes 5, which is past every index, so the empty tail is added and the
			// loop ends.
			int written = 0;
			foreach (var indexPosition in indexOfAllResult)
			{
				Inlines.Add(Text.Substring(written, indexPosition - written));
				// The highlighted Run copies characters from Text, so a case-insensitive match
				// keeps the text's own casing.
				Inlines.Add(new Run(Text.Substring(indexPosition, HighlightPhrase.Length))
				{
					Background = HighlightBackground,
					Foreground = HighlightForeground
				});

				written = indexPosition + HighlightPhrase.Length;
				// Once written is past every match index, the rest of Text is appended as plain
				// text.
				if (indexOfAllResult.TrueForAll(i => written > i))
				{
					Inlines.Add(Text.Substring(written));
					break;
				}
			}
		}

		/// <summary>
		/// Escaping makes the phrase match literally, so "a.b" does not match "axb". Matches never
		/// overlap: "aa" in "aaa" gives only index 0. With isEquals the pattern is anchored by ^
		/// and $, so index 0 is returned only when the whole Text equals the phrase, ignoring case
		/// unless isCaseSensitive is set.
		/// </summary>
		private static List<int> IndexOfAll(string sourceString, string searchText, bool isCaseSensitive, bool isEquals)
		{
			var options = isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
			searchText = Regex.Escape(searchText);
			if (isEquals)
			{
				searchText = "^" + searchText + "$";
			}
			return Regex.Matches(sourceString, searchText, options).Cast<Match>().Select(m => m.Index).ToList();
		}
	}
}
