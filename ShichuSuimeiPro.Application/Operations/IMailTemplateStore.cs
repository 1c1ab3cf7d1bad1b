/*
 * Contract for loading and saving the whole mail template set.
 */
using System.Text.Json;
using ShichuSuimeiPro.Core.Domain;

namespace ShichuSuimeiPro.Application.Operations;

public interface IMailTemplateStore
{
    MailTemplateSet Load();
    void Save(MailTemplateSet templates);
}
