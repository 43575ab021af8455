// Test helper: what a person does on a page of the example host. Loads the page in jsdom with its
// scripts, clicks the boxes whose data-item-id is given, submits its form, and prints as JSON the
// paths the page called on the host, what it shows in its result element and the error that
// stopped its script, if any.
// node page.js <host address> <page path> [data-item-id ...]
const { JSDOM } = require("jsdom");
const [host, path, ...clicks] = process.argv.slice(2);

const requests = [];
let shown;
const finish = error => {
    console.log(JSON.stringify({ Requests: requests, Shown: shown && shown.textContent, Error: error ? String(error) : null }));
    process.exit(0);
};
process.on("unhandledRejection", finish);

(async () => {
    const address = new URL(path, host).href;
    const dom = new JSDOM(await (await fetch(address)).text(), {
        url: address,
        runScripts: "dangerously",
        beforeParse(window) {
            window.fetch = async (url, options = {}) => {
                const target = new URL(url, address);
                const form = options.body instanceof window.URLSearchParams;
                requests.push({ Url: target.pathname });
                const response = await fetch(target, { method: options.method, body: options.body == null ? undefined : String(options.body), headers: form ? { "Content-Type": "application/x-www-form-urlencoded" } : {} });
                return { json: () => response.json() };
            };
        }
    });
    const document = dom.window.document;
    for (const id of clicks)
        document.querySelector(`[data-item-id="${id}"]`).click();
    document.querySelector("form").requestSubmit();
    shown = document.querySelector("[id$=resultado]");
    for (let waited = 0; !shown.textContent && waited < 120000; waited += 100)
        await new Promise(resolve => setTimeout(resolve, 100));
    finish();
})();
