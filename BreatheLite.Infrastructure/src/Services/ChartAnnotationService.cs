/*
 * Stores chart annotations for a test in SQLite through an EF Core context and turns them into
 * Plotly layout annotations for display. Reads filter by test id, while delete, insert and update
 * each save at once and return the number of rows written. Every method logs any exception and
 * rethrows it, so callers still see the failure. The list conversion maps each stored record
 * through the single-record conversion, keeping input order.
 */
using BreatheLite.Core.Models;
using BreatheLite.Infrastructure.Interfaces;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Plotly.Blazor.LayoutLib;

namespace BreatheLite.Infrastructure.Services
{
    public sealed class ChartAnnotationService : IChartAnnotationService
    {
        /// <summary>
        /// Each write calls SaveChangesAsync on this context, so any other changes pending on the
        /// same context are saved along with it.
        /// </summary>
        private readonly SqliteDbContext _sqliteDbContext;
        private readonly ILogger<ChartAnnotationService> _logger;

        public ChartAnnotationService(SqliteDbContext sqliteDbContext, ILogger<ChartAnnotationService> logger)
        {
            _sqliteDbContext = sqliteDbContext;
            _logger = logger;
        }

        public async Task<List<ChartAnnotation>> GetAsync(Guid testId)
        {
            try
            {
                // Results are not tracked, so editing a returned record changes nothing in the
                // database until it is passed to UpdateAsync, which attaches it.
                return await _sqliteDbContext.ChartAnnotations.AsNoTracking().Where(s => s.TestId == testId).ToListAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ChartAnnotationService.GetAsync");
                throw;
            }
        }

        public async Task<int> DeleteAsync(Guid id)
        {
            try
            {
                // Loaded with tracking so that Remove can act on this same instance.
                ChartAnnotation? chartAnnotation = await _sqliteDbContext.ChartAnnotations.FirstOrDefaultAsync(x => x.Id == id);

                if (chartAnnotation != null)
                {
                    _sqliteDbContext.ChartAnnotations.Remove(chartAnnotation);
                    return await _sqliteDbContext.SaveChangesAsync();
                }

                // An unknown id is not treated as an error; the caller sees 0 rows affected.
                return 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ChartAnnotationService.DeleteAsync");
                throw;
            }
        }

        public async Task<int> InsertAsync(ChartAnnotation annotation)
        {
            try
            {
                await _sqliteDbContext.ChartAnnotations.AddAsync(annotation);
                return await _sqliteDbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ChartAnnotationService.InsertAsync");
                throw;
            }
        }

        public async Task<int> UpdateAsync(ChartAnnotation annotation)
        {
            try
            {
                // Update marks the whole entity as modified, so every column is written, not only
                // the ones that changed.
                _sqliteDbContext.ChartAnnotations.Update(annotation);
                return await _sqliteDbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ChartAnnotationService.UpdateAsync");
                throw;
            }
        }

        public List<Annotation> Convert(List<ChartAnnotation> chartAnnotations)
        {
            try
            {
                // A null list throws, is logged and rethrown; an empty list yields an empty
                // result.
                ArgumentNullException.ThrowIfNull(chartAnnotations);

                List<Annotation> annotations = new();
                foreach (ChartAnnotation chartAnnotation in chartAnnotations)
                {
                    annotations.Add(Convert(chartAnnotation));
                }

                return annotations;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ChartAnnotationService.Convert");
                throw;
            }
        }

        public Annotation Convert(ChartAnnotation chartAnnotation)
        {
            try
            {
                // Text, position and arrow offsets are copied from the stored record; arrow
                // display and the remaining styling are fixed for every annotation.
                ArgumentNullException.ThrowIfNull(chartAnnotation);

                return new Annotation()
                {
                    X = chartAnnotation.X,
                    Y = chartAnnotation.Y,
                    Text = chartAnnotation.Text,
                    Ax = chartAnnotation.Ax,
                    Ay = chartAnnotation.Ay,
                    ShowArrow = true,
                    Arrowhead = 117,
                    XRef = "X",
                    YRef = "y",
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ChartAnnotationService.GetAsync");
                throw;
            }
        }
    }
}
