/*
 * Checks the page-only actions and the route-file upload of the example host, using the
 * HostFixture shared by the "host" collection. Each page action is fetched once as a full page and
 * once with the ajax flag, and only the full page is expected to contain the <html> element. The
 * upload tests post multipart forms through the host's HttpClient and read the saved file from the
 * site's App_Data folder.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    [Collection("host")]
    public class PagesTests
    {
        private readonly HostFixture host;

        public PagesTests(HostFixture host) { this.host = host; }

        /// <summary>
        /// controller and title are the same in every case, since each view's h2 is expected to
        /// show the controller name.
        /// </summary>
        [Theory]
        [InlineData("ExportarCartoes", "ExportarCartoes")]
        [InlineData("ExportarCartoesTUC", "ExportarCartoesTUC")]
        [InlineData("ExportarFotos", "ExportarFotos")]
        [InlineData("ExportarProdutos", "ExportarProdutos")]
        [InlineData("ExportarUtilizadores", "ExportarUtilizadores")]
        [InlineData("SincronizarPaperCut", "SincronizarPaperCut")]
        public void PageOnlyActionsRenderTheViewFullAndThePartialForAjax(string controller, string title)
        {
            var full = host.Get($"/{controller}/Index");
            var partial = host.Get($"/{controller}/Index", ajax: true);

            Assert.Contains("<html>", full);
            Assert.Contains($"<h2>{title}</h2>", full);
            Assert.DoesNotContain("<html>", partial);
            Assert.Contains($"<h2>{title}</h2>", partial);
        }

        [Fact]
        public void ImportJsonShowsTheCheckboxOfItsModel()
        {
            var page = host.Get("/GarriLia/ImportJSON", ajax: true);

            Assert.Contains("type=\"checkbox\"", page);
            Assert.Contains("name=\"ImportHoraio\"", page);
            Assert.Contains(">ImportarHorarios</label>", page);
        }

        [Fact]
        public void ExcelImportPostsTheFileFieldToTheSaveAction()
        {
            var page = host.Get("/ImportarRotas/ExcelImport");

            Assert.Contains("action=\"/ImportarRotas/ExcelImportSave\"", page);
            Assert.Contains("enctype=\"multipart/form-data\"", page);
            Assert.Contains("type=\"file\" name=\"userupload\"", page);
        }

        [Fact]
        public void ExcelImportSaveStoresTheUploadUnderAppData()
        {
            var form = new MultipartFormDataContent();
            // The part is named userupload, the field the ExcelImport form posts, and rotas.csv is
            // the name the file is expected under in App_Data.
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("rota;paragem\n1;Escola")), "userupload", "rotas.csv");

            var answer = host.Client.PostAsync("/ImportarRotas/ExcelImportSave", form).Result.Content.ReadAsStringAsync().Result;

            Assert.Contains("\"Ok\":true", answer);
            Assert.Equal("rota;paragem\n1;Escola", File.ReadAllText(Path.Combine(host.SiteDir, "App_Data", "rotas.csv")));
        }

        [Fact]
        public void ExcelImportSaveWithNoFileChosenAnswersTheError()
        {
            var empty = new ByteArrayContent(new byte[0]);
            // MultipartFormDataContent.Add with a file name rejects an empty one, so the
            // Content-Disposition header is set by hand to post a form with no file chosen.
            empty.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"userupload\"; filename=\"\"");
            var form = new MultipartFormDataContent { empty };

            var answer = host.Client.PostAsync("/ImportarRotas/ExcelImportSave", form).Result.Content.ReadAsStringAsync().Result;

            Assert.Contains("\"Ok\":false", answer);
            Assert.Contains("\"Message\":\"FicheiroInvalido\"", answer);
        }
    }
}
