/// <summary>
/// Checks user-typed strings against character rules. Each method rejects null or empty input, then
/// walks the string and returns false at the first character that fails. In the alphanumeric and
/// e-mail checks, letters and digits always pass, and any other character must appear in that
/// method's own allowed-character array. The e-mail check adds a second stage that parses the whole
/// value with MailAddress.
/// </summary>
internal static class StringValidators {
private static readonly char[] EmailAllowedChars;

private static readonly char[] AllowedCharsB;

private static readonly char[] AllowedCharsC;

private static readonly char[] AllowedCharsD;

internal static bool IsValidEmail(string value) {
if (string.IsNullOrEmpty(value)) {
return false;
}
bool valid = true;
for (int index = 0;index < value.Length; index += 1) {
char c = value[index];
if (char.IsLetterOrDigit(c)) {
continue;
}
// A linear search of EmailAllowedChars; a character outside it ends the scan with valid false, so
// MailAddress is never reached for that input.
bool allowed = false;
char[] chars = EmailAllowedChars;
for (int k = 0;k < chars.Length; k += 1) {
char allowedChar = chars[k];
if (c.Equals(allowedChar)) {
allowed = true;
break;
}
}
if (allowed) {
continue;
}
valid = false;
break;
}
if (!valid) {
return false;
}
// MailAddress throws FormatException on text it cannot parse, so a value like "ab" that passes the
// character filter still returns false here.
try {
new System.Net.Mail.MailAddress(value);
}
catch {
valid = false;
}
return valid;
}

internal static bool IsAlphaOnly(string value) {
if (string.IsNullOrEmpty(value)) {
return false;
}
bool valid = true;
for (int index = 0;index < value.Length; index += 1) {
if (char.IsLetter(value[index]))
continue;
valid = false;
break;
}
return valid;
}

internal static bool IsAlphaWithSpaces(string value) {
if (string.IsNullOrEmpty(value)) {
return false;
}
bool valid = true;
for (int index = 0;index < value.Length; index += 1) {
char c = value[index];
// Whitespace-only input such as "   " passes, since only null or empty input is rejected up front.
if (char.IsLetter(c) || char.IsWhiteSpace(c))
continue;
valid = false;
break;
}
return valid;
}

internal static bool IsDigitsOnly(string value) {
if (string.IsNullOrEmpty(value)) {
return false;
}
bool valid = true;
for (int index = 0;index < value.Length; index += 1) {
// char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
if (char.IsDigit(value[index]))
continue;
valid = false;
break;
}
return valid;
}

internal static bool IsAlphanumericWithAllowedB(string value) {
if (string.IsNullOrEmpty(value)) {
return false;
}
bool valid = true;
for (int index = 0;index < value.Length; index += 1) {
char c = value[index];
if (char.IsLetterOrDigit(c))
continue;
// The B, C and D variants share this scan and differ only in the array they consult; "ab12" passes
// all three without touching it.
bool allowed = false;
char[] chars = AllowedCharsB;
for (int k = 0;k < chars.Length; k += 1) {
char allowedChar = chars[k];
if (!c.Equals(allowedChar)) {
continue;
}
allowed = true;
break;
}
if (allowed)
continue;
valid = false;
break;
}
return valid;
}

internal static bool IsAlphanumericWithAllowedC(string value) {
if (string.IsNullOrEmpty(value)) {
return false;
}
bool valid = true;
for (int index = 0;index < value.Length; index += 1) {
char c = value[index];
if (char.IsLetterOrDigit(c))
continue;
bool allowed = false;
char[] chars = AllowedCharsC;
for (int k = 0;k < chars.Length; k += 1) {
char allowedChar = chars[k];
if (!c.Equals(allowedChar)) {
continue;
}
allowed = true;
break;
}
if (allowed)
continue;
valid = false;
break;
}
return valid;
}

internal static bool IsAlphanumericWithAllowedD(string value) {
if (string.IsNullOrEmpty(value)) {
return false;
}
bool valid = true;
for (int index = 0;index < value.Length; index += 1) {
char c = value[index];
if (char.IsLetterOrDigit(c))
continue;
bool allowed = false;
char[] chars = AllowedCharsD;
for (int k = 0;k < chars.Length; k += 1) {
char allowedChar = chars[k];
if (!c.Equals(allowedChar)) {
continue;
}
allowed = true;
break;
}
if (allowed)
continue;
valid = false;
break;
}
return valid;
}
}
