/*
 * Fills a DbModel from an EDMX file named at construction. The work is handed to the LoadFromEdmx
 * extension together with the stored extractor options.
 */
using EasyData.Services;
using Korzh.EasyQuery.Db;
using Korzh.EasyQuery.EntityFramework;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Korzh.EasyQuery.Services
{
    public class EdmxFileModelLoader : IModelLoader {

        private readonly EdmxModelExtractorOptions _options;
        private readonly string _fileName;

        public EdmxFileModelLoader(string fileName, EdmxModelExtractorOptions options) {
            _fileName = fileName;
            _options = options;
        }

        public Task<bool> LoadModelAsync(DataModel model, string modelId, CancellationToken ct = default) {
            // A null or nonexistent path returns false with no exception. Id is set before the
            // type check, so a wrong model type still has its Id overwritten before the throw.
            if (_fileName != null && File.Exists(_fileName)) {
                model.Id = modelId;
                if (model is DbModel dbModel) {
                    dbModel.LoadFromEdmx(_fileName, _options);
                    return Task.FromResult(true);
                } else throw new ModelLoaderException("Data model type must be DbModel");
            }
            return Task.FromResult(false);
        }

    }
}
