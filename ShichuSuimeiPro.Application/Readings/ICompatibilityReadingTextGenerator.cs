/*
 * Contract that produces compatibility reading text from two charts and their computed
 * compatibility result.
 */
using FortuneKit.Application;
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Application.Readings;

public interface ICompatibilityReadingTextGenerator
{
    string Generate(ChartResult chartA, ChartResult chartB, CompatibilityResult result);
}
