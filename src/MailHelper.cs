/*
 * Packs the Logs folder under the current directory into a new zip in its Backup folder and mails
 * it as an attachment over SMTP with TLS. The outcome is shown in message boxes. The public
 * SendMail builds a date-stamped name, and CreateZIP finds a free file name and writes the
 * archive. The private SendMail then sends it using the server, port and credentials fixed in this
 * class.
 */
using RalleRa.Resources;
using System;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace RalleRa;

public static class MailHelper
{
    private static string Address { get; } = "smtp.gmail.com";
    private static int Port { get; } = 587;
    private static string ID { get; } = "<SMTP_USER>";
    private static string PW { get; } = "<SMTP_PASSWORD>";

    /// <summary>
    /// The zip name is [Launcher] followed by the local date as a four-digit year, two-digit month
    /// and two-digit day. An empty result from CreateZIP, due to a missing Logs folder or a failed
    /// archive, shows an error and returns false without sending.
    /// </summary>
    public static bool SendMail(string from = "logs@mail.example", string to = "logs@mail.example", string subject = "Syvovo", string contents = "Syvovo AML")
    {
        var now = DateTime.Now;
        var zipName = $"[Launcher]{now.Year:D4}{now.Month:D2}{now.Day:D2}.zip";
        var zipPath = CreateZIP(Environment.CurrentDirectory + "\\Logs", Environment.CurrentDirectory + "\\Backup\\" + zipName);
        if (string.IsNullOrEmpty(zipPath))
        {
            MessageBoxExtension.Error(LangStr.TEXT_MESSAGE_63 + "\n - " + zipPath);
            return false;
        }

        return SendMail(Address, Port, ID, PW, from, new string[] { to }, subject, contents, new string[] { zipPath });
    }

    /// <summary>
    /// Every address in tos is added, but the message boxes name only tos[0], so tos must hold at
    /// least one address. Only SmtpException becomes false; other exceptions, such as a missing
    /// attachment file, leave the method.
    /// </summary>
    private static bool SendMail(string address, int port, string id, string pw, string from, string[] tos, string subject, string contents, params string[] attachments)
    {
        using SmtpClient smtp = new SmtpClient(address);
        smtp.TargetName = address;
        smtp.Port = port;
        // With EnableSsl on port 587, SmtpClient upgrades the connection by STARTTLS before
        // sending credentials.
        smtp.EnableSsl = true;
        smtp.Credentials = new NetworkCredential(id, pw);
        smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

        using (MailMessage message = new MailMessage
        {
            SubjectEncoding = System.Text.Encoding.UTF8,
            BodyEncoding = System.Text.Encoding.UTF8,
            From = new MailAddress(from),
            Subject = subject,
            Body = contents,
            IsBodyHtml = false
        })
        {
            if (tos != null && tos.Length > 0)
            {
                foreach (var to in tos)
                    message.To.Add(to);
            }

            foreach (var attachment in attachments)
            {
                var name = Path.GetFileName(attachment);
                // Each attachment is opened read-only and attached under its file name without the
                // folder.
                var fileStream = new FileStream(attachment, FileMode.Open, FileAccess.Read);
                message.Attachments.Add(new Attachment(fileStream, name));
            }

            try
            {
                smtp.Send(message);
                MessageBoxExtension.Info($"{LangStr.TEXT_MESSAGE_64}\n\n{from} -> {tos[0]}");
            }
            catch (SmtpException sE)
            {
                MessageBoxExtension.Error($"{LangStr.TEXT_MESSAGE_65}\n\n{from} -> {tos[0]}\n - {sE.Message}");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the path actually written, or an empty string when the source folder is missing or
    /// ZipArchiveHelper.CreateZIP reports failure.
    /// </summary>
    private static string CreateZIP(string sourcePath, string zipFilePath)
    {
        if (!DirectoryExtension.DirectoryExists(sourcePath))
        {
            return string.Empty;
        }

        var zipFileDir = Path.GetDirectoryName(zipFilePath);
        DirectoryExtension.CreateDirectory(zipFileDir);

        // zip 파일이 기존에 있으면, zip 파일명에 숫자 증가 시킴(기존 zip 파일 유지)
        var zipExtention = Path.GetExtension(zipFilePath);
        var zipFileName = Path.GetFileNameWithoutExtension(zipFilePath);
        int count = 0;
        var fileName = zipFileDir + "\\" + zipFileName + zipExtention;
        // Example: if X.zip exists, X_0.zip is tried, then X_1.zip, until a free name is found.
        while (fileName.FileExists())
        {
            fileName = $"{zipFileDir}\\{zipFileName}_{count++}{zipExtention}";
        }

        if (!ZipArchiveHelper.CreateZIP(sourcePath, fileName, "*.*", SearchOption.AllDirectories))
        {
            return string.Empty;
        }

        return fileName;
    }
}
