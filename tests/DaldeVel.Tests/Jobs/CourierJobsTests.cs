/*
 * Runs the courier's own jobs as scripted phone sessions against a ServerFixture and checks both
 * the screens and the stored backend state. Script takes newline-separated commands (tap, type,
 * yes/no, camera, wait, and so on) and returns the whole printed output. After(output, command,
 * nth) cuts that output to what followed the nth run of a command. State reads one backend
 * collection after the run. Each test disposes its own fixture. Tests that pass the same NewHome
 * to two Script calls use it to show what the phone kept between starts.
 */
using System.Text.Json.Nodes;
using DaldeVel.Models;
using DaldeVel.Tests.Support;
using static DaldeVel.Tests.Support.PhoneRun;
using SkiaSharp;
using Xunit;

namespace DaldeVel.Tests.Jobs;

/// <summary>
/// The courier's own jobs (J12-J16, J23), each run from its start on the phone against the backend
/// stand-in, asserting on the screens and on what the backend then holds.
/// </summary>
public class CourierJobsTests
{
    // Delivery mode on at MASP, offer 101 accepted, the navigator declined.
    const string Accept101 = "gps -23.5614 -46.6559\ntoggle Ativar\nyes\nslide\nno\n";

    /// <summary>
    /// With no parts this passes at once; otherwise every part must appear somewhere in the given
    /// screen text, in any order.
    /// </summary>
    static void Shows(string screen, params string[] parts)
    {
        foreach (var part in parts) Assert.Contains(part, screen);
    }

    /// <summary>
    /// Enumerates the backend's JSON array for one collection, so tests can filter it with LINQ and
    /// cast each field where it is read.
    /// </summary>
    static IEnumerable<JsonNode> State(ServerFixture s, string collection) => s.GetState(collection).AsArray();

    /// <summary>
    /// Always builds a JPEG of the given size through HeadRulesTests.Picture and passes the EXIF
    /// value through unchanged; J23 passes 6 to get a turned photo.
    /// </summary>
    static string Picture(int width, int height, int exif) =>
        HeadRulesTests.Picture(width, height, SKEncodedImageFormat.Jpeg, exif);

    [Fact]
    public void J12_chat_with_the_delivery_client_sends_typed_messages_only_and_lists_conversations()
    {
        using var s = new ServerFixture();
        // Opens the finished conversation and the conversation history first, then accepts 101 and
        // opens its chat. send.jpg is tapped once with an empty field and once after typing, so
        // the second tap is the only one that should send.
        var output = Script(s, LogIn() + "tap Conversas\ntap 1\nback\nback\nmenu\ntap Histórico de Conversas\nback\n"
            + Accept101 + "tap Conversas\ntap send.jpg\ntype Escreva Estou a caminho\ntap send.jpg\n");

        Assert.Contains("1. Farmácia Consolação | Entregue, obrigado!", After(output, "tap Conversas"));
        Assert.Contains("[Entrega encerrada: ]", After(output, "tap 1"));
        Assert.Contains("== Minhas Conversas ==", After(output, "tap Histórico de Conversas"));
        // The second "tap Conversas" is the chat of the accepted 101, which already holds the
        // client's message as item 1.
        Shows(After(output, "tap Conversas", 2), "== Pizzaria Bella Paulista ==", "1. Por favor, tocar o interfone do bloco B.");
        Shows(After(output, "tap send.jpg", 2), "2. Estou a caminho", "[Escreva sua mensagem: ]");

        // The empty tap sent nothing: one message from the courier to the client of 101.
        var sent = Assert.Single(State(s, "messages"), m => (int)m["Delivery_id"] == 101 && (int)m["User_id"] == 1);
        Assert.Equal("Estou a caminho", (string)sent["descricao"]);
        Assert.Equal(10, (int)sent["For_id"]);
    }

    [Fact]
    public void J13_vehicles_register_with_the_document_asks_moto_and_the_active_one_is_kept_across_starts()
    {
        using var s = new ServerFixture();
        var home = PhoneRun.NewHome();
        // The first Finalizar has no photo, so the first yes answers the moto question and the
        // second yes dismisses the photo demand. The second Finalizar, after the photo, offers
        // making the car main, and no declines it. The car is then made main from its own screen.
        // The home's Veículos button switches between Honda and Fiat.
        var output = Script(s, LogIn() + "menu\ntap Veículo(s)\ntap Cadastrar novo veículo\ntype Placa ABC1D23\ntype Modelo Fiat Fiorino\n"
            + $"tap Finalizar\nyes\nyes\ncamera {Picture(1600, 1200, 0)}\ntap Foto do Documento\nwait 2\ntap Finalizar\nno\nback\n"
            + "menu\ntap Veículo(s)\ntap Fiat\ntap Principal\nyes\nback\nback\ntap Veículos\ntap Honda\ntap Veículos\ntap Fiat\n", home);

        Assert.Contains("Este veículo é uma moto? [Sim/Não]", After(output, "tap Finalizar"));
        Assert.Contains("Você precisa enviar a foto do documento do veículo", After(output, "yes"));
        Assert.Contains("Deseja tornar Fiat Fiorino como veículo principal?", After(output, "tap Finalizar", 2));
        Assert.Contains("2. Placa: ABC-1D23 | Modelo: Fiat Fiorino", After(output, "tap Veículo(s)", 2));
        Assert.Contains("está definido como seu atual veículo", After(output, "tap Principal"));
        // The third "back" lands on home, now headed by the newly chosen Fiat.
        Assert.Contains("== Inativo - Fiat Fiorino ==", After(output, "back", 3));
        Assert.Contains("== Inativo - Honda CG 160 ==", After(output, "tap Honda"));
        Assert.Contains("== Inativo - Fiat Fiorino ==", After(output, "tap Fiat", 2));

        var car = Assert.Single(State(s, "vehicles"), v => (string)v["Placa"] == "ABC-1D23");
        Assert.Equal((1, 1, "Fiat Fiorino"), ((int)car["Id_usuario"], (int)car["Tipo"], (string)car["Modelo"]));
        // The document photo is stored under the vehicle's own Id, so this ties the upload to the
        // record found above.
        Assert.Contains(State(s, "uploads"), u => (string)u["Name"] == $"v-{(int)car["Id"]}.jpg");

        // A second start with the same home shows Fiat still active, so the choice survived on the
        // phone and was not reset to the first vehicle.
        Assert.Contains("== Inativo - Fiat Fiorino ==", After(Script(s, "screen\n", home), "screen"));
    }

    [Fact]
    public void J14_profile_saves_the_missing_birth_date_changes_the_photo_and_keeps_the_open_app_setting()
    {
        using var s = new ServerFixture();
        var home = PhoneRun.NewHome();
        // The first yes leads to the missing birth date prompt and the second yes opens the
        // profile. The photo is changed and opened, then the app setting is switched off before
        // leaving.
        var output = Script(s, LogIn("eva@daldevel.test") + "yes\nyes\n"
            + "date Data 1992-07-15\ntap Salvar\nyes\n"
            + $"camera {Picture(800, 600, 0)}\ntap Alterar foto\nwait 2\nyes\ntap image\ntap Sair\n"
            + "tap Termos de uso\ntoggle Abrir\ntap Cadastrar veículo\nback\n", home);

        Assert.Contains("Falta sua data de nascimento", After(output, "yes"));
        Assert.Contains("== Meu Perfil ==", After(output, "yes", 2));
        Assert.Contains("Cadastro atualizado com sucesso", After(output, "tap Salvar"));
        // The new photo shows at once, from the phone's file.
        Assert.Matches(@"(?s)\[image /\S+\].*Imagem alterada com sucesso", After(output, "wait 2"));
        Assert.Contains("== MinhaImagemView ==", After(output, "tap image"));
        Assert.Contains("[browser] https://zetaexpress.example/termos-e-condicoes/", After(output, "tap Termos de uso"));
        Assert.Contains("== Cadastro de novo veículo ==", After(output, "tap Cadastrar veículo"));

        var eva = Assert.Single(State(s, "users"), u => (int)u["Id"] == 5);
        Assert.StartsWith("1992-07-15", (string)eva["Nascimento"]);
        Assert.Contains(State(s, "uploads"), u => (string)u["Name"] == "p-5.jpg");

        // Next start: logged in, no birth date asked; the setting stayed off.
        var again = Script(s, "yes\nmenu\ntap Meu Perfil\n", home);
        Assert.DoesNotContain("Falta sua data de nascimento", again);
        Shows(After(again, "tap Meu Perfil"), "<Data de Nascimento: 15/07/1992>", "[off] Abrir aplicativo");
    }

    [Fact]
    public void J15_history_groups_the_month_by_day_reloads_other_months_and_reopens_deliveries()
    {
        using var s = new ServerFixture();
        // now and prev are taken from the clock, so the month picked is always the one before the
        // current one. Meses is indexed by Month - 1. When now is in January, prev falls in the
        // year before, so the year is picked as well, confirmed with yes.
        var now = DateTime.Now;
        var prev = now.AddMonths(-1);
        var output = Script(s, LogIn() + Accept101 + "tap Aguardo no Ponto 0\nmenu\ntap Histórico de Entregas\ntap A CAMINHO\nno\n"
            + $"menu\ntap Histórico de Entregas\npick Selecione {Calendario.Meses[prev.Month - 1].Nome}\n"
            + (prev.Year != now.Year ? $"yes\npick Ano {prev.Year}\n" : "")
            + $"tap 1\nback\npick Ano {prev.Year - 1}\nyes\n");

        var month = After(output, "tap Histórico de Entregas");
        Assert.Contains($"-- Dia {now.Day} --", month);
        // \d+ because a delivery's place in the day's list is not fixed; only its id and status
        // are checked.
        Assert.Matches(@"\d+\. 101 \| A CAMINHO \|", month);
        Assert.Matches(@"\d+\. 90 \| CONCLUIDO \|", month);
        // The open one resumes on home: its steps, and the start asks for the navigator again.
        Shows(After(output, "tap A CAMINHO"), "[steps] 0:done:current 1", "ALERT Vamos começar");

        // In the previous month's list, item 1 is the finished delivery 81.
        Shows(After(output, "tap 1"), "ID da entrega: 81", "Praça da Sé 108");
        Shows(After(output, "back"), "-- Dia 12 --\n1. 81 | CONCLUIDO", "-- Dia 10 --");
        // The year before prev has no deliveries, so the empty-date message shows.
        Assert.Contains("Não foi encontrado nenhum valor para esta data", After(output, $"pick Ano {prev.Year - 1}"));

        // Reopening from history and declining the navigator left 101 with carlos and at Situacao
        // 1.
        Assert.Contains(State(s, "deliveries"), d => (int)d["Id"] == 101 && (int)d["Id_entregador"] == 1 && (int)d["Situacao"] == 1);
    }

    [Fact]
    public async Task J16_earnings_show_totals_payments_and_invoices_and_reopen_their_deliveries()
    {
        using var s = new ServerFixture();
        var output = Script(s, LogIn() + "menu\ntap Meus Ganhos\ntap Entrega 91\ntap Voltar\ntap Histórico\ntap FAT-0002\n"
            + "tap Bônus\ntap Entrega 81\n");

        var geral = After(output, "tap Meus Ganhos");
        // These totals cover only the earnings not yet invoiced: two completed deliveries and one
        // cancellation charge shown as a negative value.
        Shows(geral, "R$ 26,50", "Concluidas: 2", "Canceladas: 1", "Taxa de cancelamento da entrega 92 | Valor: -R$ 4,00");
        Assert.DoesNotContain("Entrega 80", geral); // invoiced ones are under Histórico
        Assert.Contains("ID da entrega: 91", After(output, "tap Entrega 91"));
        Shows(After(output, "tap Histórico"), "1. Fatura FAT-0002 | Repasse das entregas realizadas | R$ 42", "2. Fatura FAT-0001");
        Shows(After(output, "tap FAT-0002"), "== Fatura FAT-0002 ==", "3. Bônus de indicação | R$ 5");
        Assert.Contains("== Fatura FAT-0002 ==", After(output, "tap Bônus")); // no delivery behind it
        Assert.Contains("ID da entrega: 81", After(output, "tap Entrega 81"));

        // Each delivery opened from the earnings screens costs one getdeliveryhome call. The Bônus
        // tap makes none, so there are exactly two calls, in tap order.
        var asked = State(s, "log").Select(l => (string)l).Where(l => l.Contains("getdeliveryhome")).ToList();
        Assert.Equal(2, asked.Count);
        Assert.Contains("delivery=91", asked[0]);
        Assert.Contains("delivery=81", asked[1]);

        // The network drops once home is up: the failed load, and its failed error report, alert instead of crashing.
        var down = new ServerFixture();
        var run = Task.Run(() => Run(LogIn() + "wait 6\nmenu\ntap Meus Ganhos\nquit\n", null, down.Env));
        // Waits up to 60 s for getconfig.php in the output, taken as home being up. The fixture is
        // disposed even if the wait times out.
        SpinWait.SpinUntil(() => down.Output.Contains("getconfig.php"), 60000);
        down.Dispose();
        var (offline, code) = await run;
        // Exit code 0 means the app did not crash. The full output is the failure message.
        Assert.True(code == 0, offline);
        Assert.Contains("ALERT Ooops: Falha ao comunidar com o servidor", After(offline, "tap Meus Ganhos"));
    }

    [Fact]
    public void J23_a_large_turned_camera_photo_is_uploaded_scaled_turned_and_as_png()
    {
        using var s = new ServerFixture();
        // 4000x3000, left half red, EXIF 6: the photo popup asks for at most 1000 px.
        var output = Script(s, LogIn() + $"menu\ntap Meu Perfil\ntap image\ncamera {Picture(4000, 3000, 6)}\ntap Alterar\nwait 3\nyes\ntap Sair\n");
        Assert.Contains("Imagem alterada com sucesso", After(output, "wait 3"));

        var upload = Assert.Single(State(s, "uploads"));
        Assert.Equal("p-1.jpg", (string)upload["Name"]);
        // Downloads the stored file from the fixture's public path and checks its length against
        // the Bytes the backend recorded for the upload.
        var bytes = new HttpClient().GetByteArrayAsync(s.BaseUrl + "painel/assets/img/docs/p-1.jpg").Result;
        Assert.Equal((int)upload["Bytes"], bytes.Length);
        using var codec = SKCodec.Create(new MemoryStream(bytes));
        Assert.Equal(SKEncodedImageFormat.Png, codec.EncodedFormat);
        using var saved = SKBitmap.Decode(codec);
        // 4000x3000 turned by EXIF 6 becomes 3000x4000 portrait. Capped at 1000 px on the long
        // side, that is 3000 × 1000 / 4000 = 750 wide by 1000 high.
        Assert.Equal((750, 1000), (saved.Width, saved.Height));
        // After the turn the red left half is on top: y 100 is red, and y 900, in the other half,
        // is blue.
        Assert.True(saved.GetPixel(375, 100).Red > 200 && saved.GetPixel(375, 100).Blue < 60); // turned: red on top
        Assert.True(saved.GetPixel(375, 900).Blue > 200 && saved.GetPixel(375, 900).Red < 60);
    }
}
