/*
 * Prints member cards on the installed Windows printer named by WinDriver, using a template file
 * and member data given as XML attributes. DeviceInitialize checks the printer, the template file
 * and PrintingMode, and PrintCard then parses the XML and picks a path by mode. Mode 4 fills
 * bookmarks in a Word template with Spire.Doc, converts the result to PDF and prints it with
 * Spire.Pdf. Every other mode fills placeholders in an HTML template, writes a temporary .html
 * file and opens, renders or prints it. The bitmap path keeps its PrintDocument and rendered image
 * in fields that its print event handlers read and then clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SHDocVw;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Diagnostics;
using Torrador.Win.DeviceHandling.Devices;
using Spire.Pdf;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Pdf.Print;
using System.Xml;
using System.Drawing.Imaging;

namespace Torrador.CustomClient.Drivers
{
    public partial class DriverCardPrinter : Win.DeviceHandling.Devices.CardPrinter, Win.DeviceHandling.Devices.IDriver, Win.DeviceHandling.Devices.IDriverTestable
    {
        #region IDriver methods
        /// <summary>
        /// Print job for the bitmap path; it is created in PrintUseBitmap and disposed in
        /// _printDoc_EndPrint, so only one bitmap job should be in progress at a time.
        /// </summary>
        PrintDocument _printDoc;
        /// <summary>
        /// Rendered card that _printDoc_PrintPage draws; _printDoc_EndPrint sets it back to null.
        /// </summary>
        Image _cardImg;
        /// <summary>
        /// Set true by ie_DocumentComplete.
        /// </summary>
        bool documentLoaded;
        /// <summary>
        /// Set true by ie_PrintTemplateTeardown.
        /// </summary>
        bool documentPrinted;

        /// <summary>
        /// Accepted PrintingMode values: 0 opens the HTML in Internet Explorer, 1 renders it to a
        /// bitmap, 2 prints through mshtml via rundll32, 3 goes to PrintUseIE, and 4 uses the Word
        /// template. DeviceInitialize rejects any other value, and ValidPrintModesToString lists
        /// these values in its error text.
        /// </summary>
        List<int> _validPrintModes = new List<int>() { 0, 1, 2, 3, 4 };

        /// <summary>
        /// Base64 image data that PrintCard uses as the photo when the photo attribute is empty. In
        /// mode 4 it must decode with Convert.FromBase64String into an image that Image.FromStream
        /// can read.
        /// </summary>
        private const string No_Image = "/9j/4AAQSkZJRgABAQEAYABgAAD/2wBDAAIBAQIBAQICAgICAgICAwUDAwMDAwYEBAMFBwYHBwcGBwcICQsJCAgKCAcHCg0KCgsMDAwMBwkODw0MDgsMDAz/2wBDAQICAgMDAwYDAwYMCAcIDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAz/wAARCAABAAEDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwD9/KKKKAP/2Q==";

        private const string Smily_Image = "/9j/4AAQSkZJRgABAQEAYABgAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAB4AHgDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwD3+iiigApGzjg496a7bcGsrWfEen6II0uZJJLiUZitreMyzSAdWCLzgdz0GfcUnJRV2BqnkcZBPTvVHVdXstE0+W91GfybeIZeTYzY/BQTXGibxRrl9ONRuP7M0d+YILN9l2y+krDdt9cxsDz1qaDw1o9vcC4NhHPdD/l6uszzf9/Hy3614OL4iwtCXLD335bff/wDaNGTH2vxX8MagCdMkur8A4zFBs59P3hWrZ8eIDj/AIR/Vx75tv8A49U33RgcD0HT8qMnpk49K8efFNdv3KaS87v/ACNPq67lC5+KXhvThnVHurEE4/fQ7sH0/dlq6bSNZsNdsI9Q02fz7aRdyNsZc/8AfQBrHbDLtIBB7EVmz+HNHuZ2uHsI4rgjm5tgYpQfXemG/X1roo8Up2Van9z/AEf+Ynh+zO6XO0E8mlHpXnfn+KtEu4Tp1yuq6eeZ7e7cNOoBGfKY7ckjd99jyRjArq9H8TaZrjvBZ3WLyFd09pKvlzQ/76HkfXoeCCQQa+jwePoYuPNSlfy6r1RhKDi9Taopqsc4JyfanV2EhRRRQAU1m29s0u4c89OtY/iPWhoekyXSR+bcM6Q28ROA8rsFQE9hkjJ9M0pNJXYGf4q8UjSjHp2nxLda7cL/AKPbYZggJxvcjhVA3N8xXdsIBz0y9J0SHTLy5vjPLc6hd48+4cqN2CTwqjaBlmOME89T2boek3GmW0xvrx72/nk33FxgjfgAKvJJIAAwCepPrWtk5JOMnrgcGvgM4zieLk6VJ2p/+leb/Q7KVLl1e4dU2EDb6dqr3WoWOn+Wt3eW1t5jiOITSqm9j0Ayeeh/KrA4J9q+XvihrLat8QtSYZCW7/ZUBz0T5T+BbcfxrkynLfr9Zwk7JK9yqlTkVz6iPXv+IpO3HJ7D1rhfhJrsuueCVNwztPa3DwO7EktnDg5JPZ8fhXd52kH0rhxNCWHrSoy1cXYuL5ldCevtVZNRsZL2SyivYGu48eZAsi70yMjI6jjnmsvxnqzaH4L1XUVJEkdsUQgkYd8KDxzwTXzDpeuzWPiq3113d5kuvtEhBOXy2WGc555H416uWZNLHUp1Oa1tF5szqVeVpH13gEAEnAOR25rM1PRkv5LW5hupLG+tCxt7qJQxj3Da3ysCpBHHI4rSSRJEDoRtbpgU7I3DIyBzivIpValGanB2aNGlJaieGPEv28NpuptBb61bFxJahtpkRThZVUknYwIPBYAkgkkGunD5APrXC6zp8t3bwT2hRdQspVubaRuAzJn5GI52sCynHZj179B4a1ptb0nz54liu4ZDb3UanKrKvB2nup4I9iM85r9EynNI46nrpNbr9TiqU+Rm5RRRXrmY3IPHXHavPrkXOu+OZr77Rv0fTQbaGBjw12vDTAewd4/qprtdRv7fS7KW9unWOGPbuY+5AH6kVx3hiGWLw1ZPcIUurhPtNwD182UmR/8Ax5j9K8DiLFSo4TkjvN2+Vtf0NqMbyNYncSeevfrR060UZ9q/P1udpBeuY7C6kHVYWYfgpr5E8SSGXxRq0hJy17M3Pu5r69uIvOtZYuu+Jl/MV8keKoGtvF+swMmCl7MAMf7Zx+lfWcK256i8kc2I2R7B8ApCdB1mMk7UuUYfUr/9jXrnPGPoa8o+A0BTwxqtxt4kuwgPrtQf/FV6wB82CeCSa8fOv9/qNd1+SNaPwHBfGFynw4vxk/NNCv8A4+D/AEr5o5/Ovpz4uQPP8NdSKqW8t4pOPTzF/oTXzKOen419Twu/9if+J/kjnxHxH1t4SumvfCtjcMSS/mcn2dh/Stus3QbA6boVtZlQpj3cD3Yn+taVfD4hxdWTjtd/mda2AZzWKLu48P8AjOC4SJv7L1Yxw3jg4WGcZRGI7ly8ScY+4Cc1tDr9OazfENtLeeHr6K2XN0IjNbE/wzJ80ZPvvVfyrryzFvC4mNTps/R/1f1RFSPNGx3dFU9Ovo9S0y0v4G3Q3MCTI3qrLkH8qK/TzgOQ+LcDXvw/urBThrqWKMHHPDB+P++K0toUbV+6OBVb4gZ/s/S8/dF+M/8AfmWrWOfbOK+J4pqN1qcOiTf3v/gHVh9mJzQeK4PXvi74e0LUHsvIvLuWMAu0UQCrkAgfMQTwewrc8I+MLDxlYXF3YQXMKwS+U6zqoJOM8YJ4rwamAxNOl7acGo9zdTi3ZM6DP8814b8TPhzql74tbVdKhkuIdQmiR1SN2MLkYLNhThPlyWzxu6V7lQOn06Zq8vx9TA1fa0+1hTgpqzMDwZ4aTwl4ah0pJzOVd3eUrt3Fj6ZPbA/Ct/Gcj1oPJJxjPb0orkq1Z1ZupPVvVlJJKyKWtaYmtaJfaZI/lpdwPCX/ALuR1/CvCNG+FGpp49+yXEcv9mWV0rm6MThbiMfMAhxgk4CnngnvX0IelA4Hbpg5Gcj0z+f5134HNK+DhOnT2l+D7/cROmpO7AEdjmjqaAOOufrWH4n8Sx+GLCK5ksZbvzZPLCRFQRwTkliPSvPpU51JKEFqy20ldm6AcA4I+vFHc+h6j1rz3w78XdG1/WoNKNjeWlzO5RC4Vk3ehIOfXtXoJO11B6nOK2xGFr4aXJWjZiUlJXRT+Gl59o8NTWg+7pt01gvriNEHPvRWb8I+LbxbjofEl3j8kor9TotunFvsjz2tS98V5JLbwDd3sKO8lrLFIqoMtywTj/vutBZFdQynO4BxjsPWtvUdPttVsJLO8hWW3lA3I3Q4II/UCuO8NSSy+H7ZJ5fMuLbdZzuRhjJExjYn3JXP418rxTQvCnWXS6/Vfkzow73RyfxV0C1PgnULyxsbeKaHa8jRRgO3zx85AzworubC5hvtNs7y2I8ueBJQV5B3AGm6rp8Ws6Re6fMP3N1C0TY65Ixke44P4V578ItfvJ7a/wDDmqSYvdMZVjjfhhEo2FceilQM/wC1XhRU8RgHrf2bv8pWX4NfI10jP1PTaKX60leWahRRRQAUUUUAHaqupX8GmafNd3MqxQxAbnJ6ZIA/U1a4xz07j1rzX4v6tPJo9v4c0rE+o30372GE5kCRgPjA6fwn6CurBYZ4nERpdHv5LqROVo3Lvwns4m8DW95PaxNLNdS3MbumWHzFcjj2Pp1rvcjd8xxwWye4/pWdoGlR6H4esNLiwRawKnTBZgPmP4nJ/Gm+IrqS08O3s0DAXTReVbgjJMrnYij/AIGwH49qvESeKxcuX7Unb5vQF7sdSx8NbH7L4ZkvQuF1S4OojjkiVEP58UV1On2UWm6ba2Fuu2C1jSGMeiqAB+gor9PULJJdDguWdikk469a4C+FzoXjl4SinS9WPmxyEHKXO3JTPQgrEzYznLY6dPQayfEekDXNDubAOIpnG63n25MMy/Mkg6cqwB69q58dhI4uhKlLrt5Poxwk4u5mbSDnJ+XqT1rzjx/o9/pF7b+M/Dke7ULZTbzQGNpBIjk8gc9C3tXY6JqNzdx3FrqMAt9Vs2UXMayb1UN8ykMAAQV9sgg+xOscrk8jPK+uP84r85pyq4HEOM1qtGns11+//I7bKcdDnfB/i+x8X6THc25Ed0EBuLYurNE2SOgOcEg4JA4IrocjPrjrjoK8+8VfDiWW9/tzwhKmmayrmRyjMolzjIznA6Z+7g55rMs/inceGZl0TxlYXH2+Hh72GRJAw7HaMcHn39q6ZZfHEp1cFr/c+0v815iU2tJHqp//AFUVg6N4z0DxBGX02+80BtpBhkXB49V9xW2ZY1GS4/I15dSlUpvlqJp+asaXQ/rxR6/N045rD1nxfoegW5m1G8Ma5wAIXYk+nArh734p3Gv3LaR4N0+eS8mGyO7mkSLaT0Kq2eMA9cH2rrw+W4muuaMbR7vRfeyXOKOy8YeMLDwdpouLxWlnmysNurKHcgE9Cc4zgEgHG4cc1zPgLwneTaq/jnXJlfUtRi8yO1SMoIQ3HI6/dC4/r1qbwp8Op4bmTVvGE8Wsao4UQ7yziEKeME4B7dq9C+8xGC2SSBnFb1a9LC0pYfDO8paSl0a7Ly8+pKi5PmkOOcdcgODz1JxWGllP4h8aRRiYR6dorRzXCbcmeZ8uqhv4dm2JiOp38jGMya5eTxxx6ZYMRq2oHyLU8fu2KsfNOeMKqs2Op24xzXReGNIbRNBhtJ5Vmu9xe7nC486djln/ABJ/AAAcAV6nDmWuVT61NaLb17/Izr1NOVG5iilor7Y5QpjKTyOuMU+igDmfE/heLVj/AGjaMbbWreIizuVkKDd2WTghlJ45BIDNjBOayNO1fzrhbC9tptP1IJuaCdNglI4dojkhkB44JOCM8EGu6cAgAgHnoayNZ8OafrYiNyssc0OfKureVopY89QGXB2nuOnA4yBjyczyqljodprZ/wCZpTqOBn+g4JB4Udv/AK9Q3dla6hbtbX1rFcxt96K4jDqR9D3/AErOvrfxJ4ekRliOuafuw8qQ7LmJexbaT5p7YVFPFPt/EmkXM6QNfxwXjcG0uiYZ1/4BJhyPw5r4jFZZi8JK8o6d1t9/T5nXGpGZiXnwt8F3r7n0ZI26Zt5XQfkDj9Kpn4O+D+ggvQnXH2putd4Bx8o3D1HejnuMVjHMcZFWVWX3sfs4djj7P4XeC7BxJHoySuO9zI0g/JiR+ldRY2FnptuINPtYbW3xkpbxqik/RRirDjahJxjHfpWXceItItpntWvopbkLxbW582Un0CIC36evoal1MTinytym+2rC0Y6mmC3J6HuVFZN/rqxXEljpcbajqiHJsrba7xjuZMkBRg5G4jPbNJYReJ/EM8wMB8P2KYCzSRLNNcZ+9tVseXjn7yNng9OD02jeGtL0V2ms7f8A0qVQJryXLzzY/vu3J+nQcAYAAr6DLuHKkmqmK0Xbr8zGddbRKXhrwytgkepalFFPr8yf6TdA7toOCY4yekYwMD8Tkkk9KF9vp049qF6gZH09KfX2cIRhFRirJHM3cKKKKoQUUUUAFFFFABVa6tLe+iaC7tobiFusc0YZT9QeKKKAOau/hz4fn4tIDpnr/Z6xw5PrwvX/AArM/wCFUWWf+Ro8Tn2N+v8A8RRRWcqcG7tJ/IabNG1+HOgwbftUb6kF/wCggI5s+/K10tnYWmnwRwWNtFbQIMLFAgRB+AGKKKqKSVkhDZGvRK3lCEx9iQ2aieXUFIIjhYDqBuoorRMze4BtQMmCsQBwf4uKlU3Yjcnyyw6dfU/0xRRQ2CQsDXjSHzkiCe2aKKKTKitD/9k=";

        /// <summary>
        /// Runs three checks in order, and the first one that fails throws
        /// DriverInitialisationFailure, so a later problem goes unreported until the earlier one is
        /// resolved.
        /// </summary>
        public void DeviceInitialize()
        {
            if (!DoesPrinterExist())
            {
                // The localized message has a %1 placeholder, which is filled with the configured
                // printer name.
                throw new DriverInitialisationFailure(UI.Strings.ERROR_PRINTER_NOTEXISTS.Replace("%1", WinDriver));
            }
            // A null or empty path is rejected before File.Exists is reached, so both cases give
            // the same message.
            if (string.IsNullOrEmpty(TemplateFile) || !File.Exists(TemplateFile))
            {
                throw new DriverInitialisationFailure(string.Format("The template file {0} for Card Printer is missing", TemplateFile));
            }
            if (!_validPrintModes.Contains(PrintingMode))
            {
                // With the current list the message ends in "0,1,2,3,4".
                throw new DriverInitialisationFailure(string.Format("Invalid Printing Mode. Valid Values are {0}", ValidPrintModesToString()));
            }
        }

        public void DeviceTerminate()
        {
        }

        public override string ToFriendlyName()
        {
            return UI.Strings.FRIENDLYNAME_CARDPRINTER;
        }

        public override string GetDeviceDetails()
        {
            return UI.Strings.DETAILS_CARDPRINTER.Replace("%1", WinDriver);
        }

        /// <summary>
        /// Sends a sample card through the normal PrintCard path, so the test uses the configured
        /// PrintingMode and template. The root element carries all six attributes PrintCard reads,
        /// and the photo attribute holds base64 image data.
        /// </summary>
        public void DeviceTest()
        {
            PrintCard("<member title=\"title\" firstname=\"first\" lastname=\"last\" memberno=\"memberno\" barcode=\"0123456789\" photo=\"/9j/4AAQSkZJRgABAQEAYABgAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAB4AHgDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwD3+iiigApGzjg496a7bcGsrWfEen6II0uZJJLiUZitreMyzSAdWCLzgdz0GfcUnJRV2BqnkcZBPTvVHVdXstE0+W91GfybeIZeTYzY/BQTXGibxRrl9ONRuP7M0d+YILN9l2y+krDdt9cxsDz1qaDw1o9vcC4NhHPdD/l6uszzf9/Hy3614OL4iwtCXLD335bff/wDaNGTH2vxX8MagCdMkur8A4zFBs59P3hWrZ8eIDj/AIR/Vx75tv8A49U33RgcD0HT8qMnpk49K8efFNdv3KaS87v/ACNPq67lC5+KXhvThnVHurEE4/fQ7sH0/dlq6bSNZsNdsI9Q02fz7aRdyNsZc/8AfQBrHbDLtIBB7EVmz+HNHuZ2uHsI4rgjm5tgYpQfXemG/X1roo8Up2Van9z/AEf+Ynh+zO6XO0E8mlHpXnfn+KtEu4Tp1yuq6eeZ7e7cNOoBGfKY7ckjd99jyRjArq9H8TaZrjvBZ3WLyFd09pKvlzQ/76HkfXoeCCQQa+jwePoYuPNSlfy6r1RhKDi9Taopqsc4JyfanV2EhRRRQAU1m29s0u4c89OtY/iPWhoekyXSR+bcM6Q28ROA8rsFQE9hkjJ9M0pNJXYGf4q8UjSjHp2nxLda7cL/AKPbYZggJxvcjhVA3N8xXdsIBz0y9J0SHTLy5vjPLc6hd48+4cqN2CTwqjaBlmOME89T2boek3GmW0xvrx72/nk33FxgjfgAKvJJIAAwCepPrWtk5JOMnrgcGvgM4zieLk6VJ2p/+leb/Q7KVLl1e4dU2EDb6dqr3WoWOn+Wt3eW1t5jiOITSqm9j0Ayeeh/KrA4J9q+XvihrLat8QtSYZCW7/ZUBz0T5T+BbcfxrkynLfr9Zwk7JK9yqlTkVz6iPXv+IpO3HJ7D1rhfhJrsuueCVNwztPa3DwO7EktnDg5JPZ8fhXd52kH0rhxNCWHrSoy1cXYuL5ldCevtVZNRsZL2SyivYGu48eZAsi70yMjI6jjnmsvxnqzaH4L1XUVJEkdsUQgkYd8KDxzwTXzDpeuzWPiq3113d5kuvtEhBOXy2WGc555H416uWZNLHUp1Oa1tF5szqVeVpH13gEAEnAOR25rM1PRkv5LW5hupLG+tCxt7qJQxj3Da3ysCpBHHI4rSSRJEDoRtbpgU7I3DIyBzivIpValGanB2aNGlJaieGPEv28NpuptBb61bFxJahtpkRThZVUknYwIPBYAkgkkGunD5APrXC6zp8t3bwT2hRdQspVubaRuAzJn5GI52sCynHZj179B4a1ptb0nz54liu4ZDb3UanKrKvB2nup4I9iM85r9EynNI46nrpNbr9TiqU+Rm5RRRXrmY3IPHXHavPrkXOu+OZr77Rv0fTQbaGBjw12vDTAewd4/qprtdRv7fS7KW9unWOGPbuY+5AH6kVx3hiGWLw1ZPcIUurhPtNwD182UmR/8Ax5j9K8DiLFSo4TkjvN2+Vtf0NqMbyNYncSeevfrR060UZ9q/P1udpBeuY7C6kHVYWYfgpr5E8SSGXxRq0hJy17M3Pu5r69uIvOtZYuu+Jl/MV8keKoGtvF+swMmCl7MAMf7Zx+lfWcK256i8kc2I2R7B8ApCdB1mMk7UuUYfUr/9jXrnPGPoa8o+A0BTwxqtxt4kuwgPrtQf/FV6wB82CeCSa8fOv9/qNd1+SNaPwHBfGFynw4vxk/NNCv8A4+D/AEr5o5/Ovpz4uQPP8NdSKqW8t4pOPTzF/oTXzKOen419Twu/9if+J/kjnxHxH1t4SumvfCtjcMSS/mcn2dh/Stus3QbA6boVtZlQpj3cD3Yn+taVfD4hxdWTjtd/mda2AZzWKLu48P8AjOC4SJv7L1Yxw3jg4WGcZRGI7ly8ScY+4Cc1tDr9OazfENtLeeHr6K2XN0IjNbE/wzJ80ZPvvVfyrryzFvC4mNTps/R/1f1RFSPNGx3dFU9Ovo9S0y0v4G3Q3MCTI3qrLkH8qK/TzgOQ+LcDXvw/urBThrqWKMHHPDB+P++K0toUbV+6OBVb4gZ/s/S8/dF+M/8AfmWrWOfbOK+J4pqN1qcOiTf3v/gHVh9mJzQeK4PXvi74e0LUHsvIvLuWMAu0UQCrkAgfMQTwewrc8I+MLDxlYXF3YQXMKwS+U6zqoJOM8YJ4rwamAxNOl7acGo9zdTi3ZM6DP8814b8TPhzql74tbVdKhkuIdQmiR1SN2MLkYLNhThPlyWzxu6V7lQOn06Zq8vx9TA1fa0+1hTgpqzMDwZ4aTwl4ah0pJzOVd3eUrt3Fj6ZPbA/Ct/Gcj1oPJJxjPb0orkq1Z1ZupPVvVlJJKyKWtaYmtaJfaZI/lpdwPCX/ALuR1/CvCNG+FGpp49+yXEcv9mWV0rm6MThbiMfMAhxgk4CnngnvX0IelA4Hbpg5Gcj0z+f5134HNK+DhOnT2l+D7/cROmpO7AEdjmjqaAOOufrWH4n8Sx+GLCK5ksZbvzZPLCRFQRwTkliPSvPpU51JKEFqy20ldm6AcA4I+vFHc+h6j1rz3w78XdG1/WoNKNjeWlzO5RC4Vk3ehIOfXtXoJO11B6nOK2xGFr4aXJWjZiUlJXRT+Gl59o8NTWg+7pt01gvriNEHPvRWb8I+LbxbjofEl3j8kor9TotunFvsjz2tS98V5JLbwDd3sKO8lrLFIqoMtywTj/vutBZFdQynO4BxjsPWtvUdPttVsJLO8hWW3lA3I3Q4II/UCuO8NSSy+H7ZJ5fMuLbdZzuRhjJExjYn3JXP418rxTQvCnWXS6/Vfkzow73RyfxV0C1PgnULyxsbeKaHa8jRRgO3zx85AzworubC5hvtNs7y2I8ueBJQV5B3AGm6rp8Ws6Re6fMP3N1C0TY65Ixke44P4V578ItfvJ7a/wDDmqSYvdMZVjjfhhEo2FceilQM/wC1XhRU8RgHrf2bv8pWX4NfI10jP1PTaKX60leWahRRRQAUUUUAHaqupX8GmafNd3MqxQxAbnJ6ZIA/U1a4xz07j1rzX4v6tPJo9v4c0rE+o30372GE5kCRgPjA6fwn6CurBYZ4nERpdHv5LqROVo3Lvwns4m8DW95PaxNLNdS3MbumWHzFcjj2Pp1rvcjd8xxwWye4/pWdoGlR6H4esNLiwRawKnTBZgPmP4nJ/Gm+IrqS08O3s0DAXTReVbgjJMrnYij/AIGwH49qvESeKxcuX7Unb5vQF7sdSx8NbH7L4ZkvQuF1S4OojjkiVEP58UV1On2UWm6ba2Fuu2C1jSGMeiqAB+gor9PULJJdDguWdikk469a4C+FzoXjl4SinS9WPmxyEHKXO3JTPQgrEzYznLY6dPQayfEekDXNDubAOIpnG63n25MMy/Mkg6cqwB69q58dhI4uhKlLrt5Poxwk4u5mbSDnJ+XqT1rzjx/o9/pF7b+M/Dke7ULZTbzQGNpBIjk8gc9C3tXY6JqNzdx3FrqMAt9Vs2UXMayb1UN8ykMAAQV9sgg+xOscrk8jPK+uP84r85pyq4HEOM1qtGns11+//I7bKcdDnfB/i+x8X6THc25Ed0EBuLYurNE2SOgOcEg4JA4IrocjPrjrjoK8+8VfDiWW9/tzwhKmmayrmRyjMolzjIznA6Z+7g55rMs/inceGZl0TxlYXH2+Hh72GRJAw7HaMcHn39q6ZZfHEp1cFr/c+0v815iU2tJHqp//AFUVg6N4z0DxBGX02+80BtpBhkXB49V9xW2ZY1GS4/I15dSlUpvlqJp+asaXQ/rxR6/N045rD1nxfoegW5m1G8Ma5wAIXYk+nArh734p3Gv3LaR4N0+eS8mGyO7mkSLaT0Kq2eMA9cH2rrw+W4muuaMbR7vRfeyXOKOy8YeMLDwdpouLxWlnmysNurKHcgE9Cc4zgEgHG4cc1zPgLwneTaq/jnXJlfUtRi8yO1SMoIQ3HI6/dC4/r1qbwp8Op4bmTVvGE8Wsao4UQ7yziEKeME4B7dq9C+8xGC2SSBnFb1a9LC0pYfDO8paSl0a7Ly8+pKi5PmkOOcdcgODz1JxWGllP4h8aRRiYR6dorRzXCbcmeZ8uqhv4dm2JiOp38jGMya5eTxxx6ZYMRq2oHyLU8fu2KsfNOeMKqs2Op24xzXReGNIbRNBhtJ5Vmu9xe7nC486djln/ABJ/AAAcAV6nDmWuVT61NaLb17/Izr1NOVG5iilor7Y5QpjKTyOuMU+igDmfE/heLVj/AGjaMbbWreIizuVkKDd2WTghlJ45BIDNjBOayNO1fzrhbC9tptP1IJuaCdNglI4dojkhkB44JOCM8EGu6cAgAgHnoayNZ8OafrYiNyssc0OfKureVopY89QGXB2nuOnA4yBjyczyqljodprZ/wCZpTqOBn+g4JB4Udv/AK9Q3dla6hbtbX1rFcxt96K4jDqR9D3/AErOvrfxJ4ekRliOuafuw8qQ7LmJexbaT5p7YVFPFPt/EmkXM6QNfxwXjcG0uiYZ1/4BJhyPw5r4jFZZi8JK8o6d1t9/T5nXGpGZiXnwt8F3r7n0ZI26Zt5XQfkDj9Kpn4O+D+ggvQnXH2putd4Bx8o3D1HejnuMVjHMcZFWVWX3sfs4djj7P4XeC7BxJHoySuO9zI0g/JiR+ldRY2FnptuINPtYbW3xkpbxqik/RRirDjahJxjHfpWXceItItpntWvopbkLxbW582Un0CIC36evoal1MTinytym+2rC0Y6mmC3J6HuVFZN/rqxXEljpcbajqiHJsrba7xjuZMkBRg5G4jPbNJYReJ/EM8wMB8P2KYCzSRLNNcZ+9tVseXjn7yNng9OD02jeGtL0V2ms7f8A0qVQJryXLzzY/vu3J+nQcAYAAr6DLuHKkmqmK0Xbr8zGddbRKXhrwytgkepalFFPr8yf6TdA7toOCY4yekYwMD8Tkkk9KF9vp049qF6gZH09KfX2cIRhFRirJHM3cKKKKoQUUUUAFFFFABVa6tLe+iaC7tobiFusc0YZT9QeKKKAOau/hz4fn4tIDpnr/Z6xw5PrwvX/AArM/wCFUWWf+Ro8Tn2N+v8A8RRRWcqcG7tJ/IabNG1+HOgwbftUb6kF/wCggI5s+/K10tnYWmnwRwWNtFbQIMLFAgRB+AGKKKqKSVkhDZGvRK3lCEx9iQ2aieXUFIIjhYDqBuoorRMze4BtQMmCsQBwf4uKlU3Yjcnyyw6dfU/0xRRQ2CQsDXjSHzkiCe2aKKKTKitD/9k=\" />");
        }
        #endregion

        /// <summary>
        /// Takes an XML string whose root element carries title, firstname, lastname, memberno,
        /// barcode and photo attributes. Data problems appear as a message box; they are not thrown
        /// to the caller.
        /// </summary>
        public override void PrintCard(string cardData)
        {
            XmlDocument doc = new XmlDocument();
            string title = "";
            string firstName = "";
            string lastName = "";
            string memberNo = "";
            string barcode = "";
            string photo = "";
            string html;
            string htmlFile;
            try
            {
                // A missing attribute makes GetNamedItem return null, and the InnerText access
                // then throws NullReferenceException. The catch below handles that exception the
                // same way as malformed XML.
                doc.LoadXml(cardData);
                title = doc.DocumentElement.Attributes.GetNamedItem("title").InnerText;
                firstName = doc.DocumentElement.Attributes.GetNamedItem("firstname").InnerText;
                lastName = doc.DocumentElement.Attributes.GetNamedItem("lastname").InnerText;
                memberNo = doc.DocumentElement.Attributes.GetNamedItem("memberno").InnerText;
                barcode = doc.DocumentElement.Attributes.GetNamedItem("barcode").InnerText;
                photo = doc.DocumentElement.Attributes.GetNamedItem("photo").InnerText;
                // Only the photo has a fallback. An empty text attribute is simply substituted as
                // an empty string.
                if (string.IsNullOrEmpty(photo))
                {
                    photo = No_Image;
                }
            }
            catch (Exception ex)
            {
                // A parse error is reported in a message box and is not rethrown, and no card is
                // printed.
                MessageBox.Show("Error parsing card data xml. Details:" + ex.Message);
                return;
            }

            // Word mode reads TemplateFile as a Word document, so it must branch before the
            // template is read as HTML text below.
            if (PrintingMode == 4)
            {
                PrintUseWord(title, firstName, lastName, memberNo, barcode, photo);
                return;
            }

            // Each placeholder is replaced everywhere it occurs in the template; a placeholder
            // missing from the template is simply left out.
            html = File.ReadAllText(TemplateFile);
            // Values are HTML-encoded before substitution so member text cannot add markup; for
            // example "Smith & Co" becomes "Smith &amp; Co".
            html = html.Replace("Member_Title", System.Net.WebUtility.HtmlEncode(title));
            html = html.Replace("Member_FirstName", System.Net.WebUtility.HtmlEncode(firstName));
            html = html.Replace("Member_LastName", System.Net.WebUtility.HtmlEncode(lastName));
            html = html.Replace("Member_MemberNo", System.Net.WebUtility.HtmlEncode(memberNo));
            html = html.Replace("Member_Barcode", System.Net.WebUtility.HtmlEncode(barcode));
            html = html.Replace("Member_Photo", System.Net.WebUtility.HtmlEncode(photo));

            // GetTempFileName creates an empty .tmp file and returns its path. Appending ".html"
            // gives a second path, and that path is the file written here, so the browser and
            // mshtml treat it as HTML.
            htmlFile = Path.GetTempFileName() + ".html";
            File.WriteAllText(htmlFile, html);
            // Processes the UI thread's pending window messages twice before any print path
            // starts.
            Application.DoEvents();
            Application.DoEvents();

            if (PrintingMode == 0)
            {
                // Opens the card in Internet Explorer and returns at once, without waiting;
                // printing is then left to the user.
                Process.Start("IExplore.exe", htmlFile);
                return;
            }
            if (PrintingMode == 1)
            {
                PrintUseBitmap(htmlFile);
                return;
            }
            if (PrintingMode == 2)
            {
                PrintUseShell(htmlFile);
                return;
            }
            if (PrintingMode == 3)
            {
                PrintUseIE(htmlFile);
                return;
            }
        }

        /// <summary>
        /// Marks documentLoaded as true when the browser reports that a document has finished
        /// loading.
        /// </summary>
        private void ie_DocumentComplete(object pDisp, ref object URL)
        {
            documentLoaded = true;
        }

        /// <summary>
        /// Marks documentPrinted as true when the print template is torn down.
        /// </summary>
        private void ie_PrintTemplateTeardown(object pDisp)
        {
            documentPrinted = true;
        }

        /// <summary>
        /// Matches the configured name exactly, using case-sensitive string equality, against every
        /// installed printer name. The loop does not stop at the first match, but the result is the
        /// same.
        /// </summary>
        private bool DoesPrinterExist()
        {
            bool exists = false;
            foreach (object printer in PrinterSettings.InstalledPrinters)
            {
                if ((string)printer == WinDriver)
                {
                    exists = true;
                }
            }
            return exists;
        }

        /// <summary>
        /// Renders the HTML file to an image and prints it as one landscape page on WinDriver.
        /// Print() runs the PrintPage and EndPrint handlers below before it returns.
        /// </summary>
        private void PrintUseBitmap(string fileName)
        {
            _cardImg = GetImageOfMemberCard(fileName);
            _printDoc = new PrintDocument();
            // With zero margins and OriginAtMargins false, drawing at (0,0) in PrintPage starts at
            // the corner of the printable area.
            _printDoc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            _printDoc.OriginAtMargins = false;
            _printDoc.DefaultPageSettings.Landscape = true;
            _printDoc.PrinterSettings.PrinterName = WinDriver;
            // The handlers are attached per job and detached again in _printDoc_EndPrint, so
            // repeated calls do not stack handlers on a job.
            _printDoc.PrintPage += _printDoc_PrintPage;
            _printDoc.EndPrint += _printDoc_EndPrint;
            _printDoc.Print();
        }

        /// <summary>
        /// Runs after the last page and releases everything PrintUseBitmap set up: the handlers,
        /// the PrintDocument and the image reference.
        /// </summary>
        private void _printDoc_EndPrint(object sender, PrintEventArgs e)
        {
            _printDoc.PrintPage -= _printDoc_PrintPage;
            _printDoc.EndPrint -= _printDoc_EndPrint;
            _printDoc.Dispose();
            _cardImg = null;
        }

        /// <summary>
        /// Draws the card once at its native size. HasMorePages is left false, so the job has
        /// exactly one page.
        /// </summary>
        private void _printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            if (_cardImg != null)
            {
                e.Graphics.DrawImage(_cardImg, 0, 0);
            }
        }

        /// <summary>
        /// Loads the HTML in an off-screen WebBrowser, captures the page as a bitmap and copies its
        /// top-left 1013×643 pixels onto cardtemplate.bmp. That bitmap comes from the current
        /// working directory, not from TemplateFile, and the changed template image is what gets
        /// printed.
        /// </summary>
        private Image GetImageOfMemberCard(string fileName)
        {
            if (!File.Exists("cardtemplate.bmp"))
            {
                throw new Exception("File cardtemplate.bmp does not exist");
            }

            System.Windows.Forms.WebBrowser browser = new System.Windows.Forms.WebBrowser();
            browser.ScrollBarsEnabled = false;
            browser.ScriptErrorsSuppressed = true;
            try
            {
                // Navigation completes asynchronously, so the loop keeps pumping messages until
                // ReadyState reaches Complete; without that, the body below would not be
                // available.
                browser.Navigate(fileName);
                while (browser.ReadyState != WebBrowserReadyState.Complete)
                {
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            // Sizing the control to the body's full scroll rectangle, with scroll bars disabled,
            // lets DrawToBitmap capture the whole page rather than only the default viewport.
            browser.Width = browser.Document.Body.ScrollRectangle.Width;
            browser.Height = browser.Document.Body.ScrollRectangle.Height;

            Bitmap bitmap = new Bitmap(browser.Width, browser.Height);
            browser.DrawToBitmap(bitmap, browser.ClientRectangle);

            // The capture goes through a BMP-encoded memory stream and is read back as a new Image
            // before the region is copied.
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Bmp);
            Image cardImage = Image.FromStream(stream);

            Image template = Image.FromFile("cardtemplate.bmp");
            // The source and destination rectangles are identical, so the pixels are copied 1:1
            // with no scaling, to the same position on the template.
            CopyRegionIntoImage(cardImage, new Rectangle(0, 0, 1013, 643), ref template, new Rectangle(0, 0, 1013, 643));

            browser.Dispose();
            return template;
        }

        /// <summary>
        /// Has rundll32 call PrintHTML in mshtml.dll with the HTML file and the printer name, each
        /// quoted so paths and names with spaces stay single arguments. WaitForExit makes the call
        /// block until that process ends.
        /// </summary>
        private void PrintUseShell(string fileName)
        {
            Process process = new Process
            {
                StartInfo =
                {
                    FileName = "rundll32",
                    Arguments = string.Format("mshtml.dll,PrintHTML \"{0}\" \"{1}\"", fileName, WinDriver),
                    UseShellExecute = true,
                    RedirectStandardOutput = false
                }
            };
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// Builds a comma-separated list; a comma follows a value unless the first index of that
        /// value is the last index in the list. For { 0, 1, 2, 3, 4 } this gives "0,1,2,3,4".
        /// </summary>
        private string ValidPrintModesToString()
        {
            string result = "";
            foreach (int mode in _validPrintModes)
            {
                result += mode.ToString();
                result += _validPrintModes.IndexOf(mode) < _validPrintModes.Count - 1 ? "," : "";
            }
            return result;
        }

        /// <summary>
        /// Draws srcRegion of the source onto destRegion of the destination in pixel units, scaling
        /// if the two rectangles differ in size. Only the destination's pixels change. The Graphics
        /// object is disposed by the using block.
        /// </summary>
        public static void CopyRegionIntoImage(Image srcBitmap, Rectangle srcRegion, ref Image destBitmap, Rectangle destRegion)
        {
            using (Graphics graphics = Graphics.FromImage(destBitmap))
            {
                graphics.DrawImage(srcBitmap, destRegion, srcRegion, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Fills the Word template's bookmarks, inserts the photo, saves the document as a
        /// temporary PDF and prints that PDF landscape at actual size on WinDriver. A photo that is
        /// not valid base64 makes Convert.FromBase64String throw a FormatException, which is not
        /// caught here.
        /// </summary>
        private void PrintUseWord(string title, string firstName, string lastName, string memberno, string barcode, string photo)
        {
            string pdfFile = Path.GetTempFileName() + ".pdf";
            using (Spire.Doc.Document document = new Spire.Doc.Document(TemplateFile))
            {
                // The photo is decoded before the bookmarks are checked, so bad photo data stops
                // the whole card even when the template has no Member_Photo bookmark.
                Image photoImage = Image.FromStream(new MemoryStream(Convert.FromBase64String(photo)));

                // A missing bookmark is skipped without error, so a template may carry any subset
                // of these fields.
                ReplaceBookmark(document, "Member_Title", title);
                ReplaceBookmark(document, "Member_FirstName", firstName);
                ReplaceBookmark(document, "Member_LastName", lastName);
                ReplaceBookmark(document, "Member_MemberNo", memberno);
                ReplaceBookmark(document, "Member_Barcode", barcode);

                Spire.Doc.Bookmark photoBookmark = document.Bookmarks.FindByName("Member_Photo");
                ToPdfParameterList pdfParameters;
                if (photoBookmark != null)
                {
                    DocPicture picture = new DocPicture(document);
                    picture.LoadImage(photoImage);

                    // Size comes from the PhotoWidth and PhotoHeight custom document properties. A
                    // missing or unreadable property gives 0, and 0 falls back to 40, so a
                    // template with neither property gets a 40×40 picture.
                    int width = GetCustomPropertyInt(document, "PhotoWidth");
                    int height = GetCustomPropertyInt(document, "PhotoHeight");
                    if (width == 0)
                    {
                        width = 40;
                    }
                    if (height == 0)
                    {
                        height = 40;
                    }
                    picture.Width = width;
                    picture.Height = height;

                    // The picture goes in at the bookmark start's own position in its paragraph,
                    // placing it just before the bookmark start. The bookmark is then removed,
                    // leaving the picture in its place.
                    int index = photoBookmark.BookmarkStart.OwnerParagraph.ChildObjects.IndexOf(photoBookmark.BookmarkStart);
                    photoBookmark.BookmarkStart.OwnerParagraph.ChildObjects.Insert(index, picture);
                    document.Bookmarks.Remove(photoBookmark);
                }

                pdfParameters = new ToPdfParameterList();
                // Every font is embedded so that the PDF prints with the template's fonts on a
                // machine that may lack them.
                pdfParameters.IsEmbeddedAllFonts = true;
                document.SaveToFile(pdfFile, pdfParameters);

                using (PdfDocument pdf = new PdfDocument())
                {
                    pdf.LoadFromFile(pdfFile);
                    // ActualSize stops the PDF from being scaled to fit the printer page, so the
                    // card keeps the dimensions set in the template.
                    pdf.PageScaling = PdfPrintPageScaling.ActualSize;
                    pdf.PrintDocument.DefaultPageSettings.Landscape = true;
                    pdf.PrinterName = WinDriver;
                    pdf.PrintDocument.Print();
                    pdf.Close();
                }
                document.Close();
            }
        }

        /// <summary>
        /// Writes the string into a new MemoryStream and rewinds it to position 0 so a reader
        /// starts at the beginning. The StreamWriter is flushed but not disposed, because disposing
        /// it would also close the returned stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Returns the named custom property as an int, or 0 when the property is missing or the
        /// lookup or conversion throws. Callers therefore cannot tell a stored 0 from an absent
        /// property.
        /// </summary>
        private int GetCustomPropertyInt(Spire.Doc.Document document, string name)
        {
            try
            {
                Spire.Doc.DocumentProperty property = document.CustomDocumentProperties[name];
                if (property != null)
                {
                    return property.ToInt();
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Replaces the bookmark's content with the given text and then removes the bookmark
        /// itself. A name not found in the document leaves it unchanged.
        /// </summary>
        private void ReplaceBookmark(Spire.Doc.Document document, string bookmarkName, string value)
        {
            Spire.Doc.Bookmark bookmark = document.Bookmarks.FindByName(bookmarkName);
            if (bookmark != null)
            {
                BookmarksNavigator navigator = new BookmarksNavigator(document);
                navigator.MoveToBookmark(bookmarkName);
                navigator.ReplaceBookmarkContent(value, true);
                document.Bookmarks.Remove(bookmark);
            }
        }
    }
}
