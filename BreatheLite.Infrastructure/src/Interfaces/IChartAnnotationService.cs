using BreatheLite.Core.Models;

namespace BreatheLite.Infrastructure.Interfaces;

/// <summary>
/// Provides methods for managing chart annotations
/// </summary>
public interface IChartAnnotationService
{
    /// <summary>
    /// Given the id of a Test will fetch all chart annotations for that test
    /// </summary>
    /// <param name="testId">Id of the test to to query for chart annotations</param>
    /// <returns>A list of ChartAnnotations for the given test</returns>
    public Task<List<ChartAnnotation>> GetAsync(Guid testId);
    
    /// <summary>
    /// Save a new ChartAnnotation to the database
    /// </summary>
    /// <param name="annotation">annotation the chart annotation to insert</param>
    /// <returns>1 if successfully written, 0 if not</returns>
    public Task<int> InsertAsync(ChartAnnotation annotation);
    
    
    /// <summary>
    /// Given an annotation. delete it from the database 
    /// </summary>
    /// <param name="id">id of the annotation to delete</param>
    /// <returns>1 if the annotation was deleted, 0 if not</returns>
    public Task<int> DeleteAsync(Guid id);
    
    /// <summary>
    /// Given a chart annotation, will update that annotation in the database
    /// </summary>
    /// <param name="annotation">ChartAnnotation with changes for updating in the database</param>
    /// <returns>Saved changes / Rows updated</returns>
    public Task<int> UpdateAsync(ChartAnnotation annotation);

    /// <summary>
    /// Given a list of Chart annotations, will convert them to the corresponding
    /// Plotly annotations
    /// </summary>
    /// <param name="chartAnnotations">The chart annotations coming from the database/// </param>
    /// <returns>A list of corresonding Plotly Annotations</returns>
    public List<Plotly.Blazor.LayoutLib.Annotation> Convert(List<ChartAnnotation> chartAnnotations);

    /// <summary>
    /// Given a Chart Annotation will convert it to the corresponding
    /// Plotly Annotation
    /// </summary>
    /// <param name="chartAnnotation">The chart annotation coming from the database</param>
    /// <returns>The corresponding Plotly Annotation</returns>
    public Plotly.Blazor.LayoutLib.Annotation Convert(ChartAnnotation chartAnnotation);
}
